/*
 * Removes its object at load in non-debug builds, keeping it only in development builds.
 */
using UnityEngine;

public class DestroyInProduction : MonoBehaviour
{
    void Awake()
    {
        if (!Debug.isDebugBuild)
        {
            Destroy(this.gameObject);
        }
    }
}
