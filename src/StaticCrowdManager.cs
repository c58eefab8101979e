/*
 * Shows the first N crowd members for the room's player count N, clamped to the list, and picks
 * random positions among those shown.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The standing crowd: one crowd member shown for each player counted in the room.
/// </summary>
public class StaticCrowdManager : MonoBehaviour
{
    public static StaticCrowdManager instance;

    public List<GameObject> crowdMembers = new List<GameObject>();
    public int activeCount;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public void UpdateCrowdFromPlayerCount()
    {
        // With 7 players and 5 members all 5 show; a count of 0 hides every member.
        int target = Mathf.Clamp(NetworkedPlayerCounter.instance.count, 0, crowdMembers.Count);
        for (int i = 0; i < crowdMembers.Count; i++)
        {
            crowdMembers[i].SetActive(i < target);
        }
        activeCount = target;
    }

    public Vector3 GetRandomPosition()
    {
        if (activeCount == 0)
        {
            return transform.position;
        }
        // The integer Random.Range excludes its maximum, so only shown members, indices 0 to
        // activeCount - 1, are picked.
        return crowdMembers[Random.Range(0, activeCount)].transform.position;
    }
}
