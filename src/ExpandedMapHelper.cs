/*
 * Exposes the last awakened instance through a static field and holds no other state.
 */
using UnityEngine;

public class ExpandedMapHelper : MonoBehaviour
{
    public static ExpandedMapHelper instance;

    private void Awake()
    {
        instance = this;
    }
}
