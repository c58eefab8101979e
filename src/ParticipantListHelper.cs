/*
 * Shows the players in the current Photon room as rows under a container, rebuilding the whole
 * list when the panel is enabled or disabled, or when a player joins or leaves while it is active.
 * Each rebuild destroys the old rows, collects and sorts the nicknames, creates one row per name
 * from the prefab, and shows a note when the local player is alone.
 */
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

public class ParticipantListHelper : MonoBehaviourPunCallbacks
{
    public static ParticipantListHelper instance;

    public Transform itemContainer;
    public GameObject itemPrefab;
    public GameObject justYouText;

    List<string> playerNames = new List<string>();


    private void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        instance = null;
        itemContainer = null;
        playerNames = null;
        itemPrefab = null;
        justYouText = null;
    }


    void RemoveAllEntries()
    {
        // Walks from the last child down to index 0 so each index stays valid while children are
        // destroyed.
        for (var counter = itemContainer.childCount - 1; counter >= 0; counter--)
        {
            Destroy(itemContainer.GetChild(counter).gameObject);
        }
    }


    public override void OnEnable()
    {
        base.OnEnable();
        RefreshPlayerList();
    }

    public override void OnDisable()
    {
        base.OnDisable();
        RefreshPlayerList();
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        if (!gameObject.activeInHierarchy)
            return;

        RefreshPlayerList();
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        if (!gameObject.activeInHierarchy)
            return;

        RefreshPlayerList();
    }

    public void RefreshPlayerList()
    {
        RemoveAllEntries();
        // Old rows are removed first, so outside a room the list is left empty.
        if (PhotonNetwork.CurrentRoom == null) return;

        justYouText.SetActive(PhotonNetwork.CurrentRoom.PlayerCount == 1);

        playerNames.Clear();
        foreach (var item in PhotonNetwork.CurrentRoom.Players)
        {
            playerNames.Add(item.Value.NickName);
        }
        // Sorted alphabetically, so rows don't follow join order; duplicate nicknames each get
        // their own row.
        playerNames.Sort();
        for (int i = 0; i < playerNames.Count; i++)
        {
            var gObj = Instantiate(itemPrefab);
            gObj.GetComponent<ParticipantItemScript>().playerNameText.text = playerNames[i];

            // Passing false keeps the prefab's local layout instead of its world position.
            gObj.transform.SetParent(itemContainer, false);
        }
    }
}
