/*
 * Keeps a running count of networked players behind a static instance, and asks the crowd manager
 * to update the crowd after every add or remove.
 */
using UnityEngine;

public class NetworkedPlayerCounter : MonoBehaviour
{
    public static NetworkedPlayerCounter instance;

    [HideInInspector]
    public int count;

    void Awake() {
        instance = this;
    }

    void OnDestroy() {
        instance = null;
    }

    public void AddPlayer () {
        count++;
        StaticCrowdManager.instance.UpdateCrowdFromPlayerCount();
    }

    public void RemovePlayer () {
        count--;
        StaticCrowdManager.instance.UpdateCrowdFromPlayerCount();
    }
}
