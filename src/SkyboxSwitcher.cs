/*
 * Keeps the room's skybox in step for all players: a requested index is written as a room custom
 * property, and each client applies it when Photon reports the change, while Start applies an
 * index already stored for late joiners. Outside a room the index is applied at once.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// The room's sky: switched for everyone through a room property, which late joiners read too.
/// </summary>
public class SkyboxSwitcher : MonoBehaviourPunCallbacks
{
    public static SkyboxSwitcher instance;

    public List<Material> skyboxes = new List<Material>();
    public int nightIndex = 2;
    public int currentIndex;

    const string skyIndexKey = "skyIndex";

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

    void Start()
    {
        // A missing key gives null from Photon's Hashtable, which the int pattern rejects, so a
        // fresh room keeps the scene's sky.
        if (PhotonNetwork.CurrentRoom != null && PhotonNetwork.CurrentRoom.CustomProperties[skyIndexKey] is int index)
        {
            SwitchSky(index);
        }
    }

    public void SwitchSkyNetworked(int index)
    {
        if (PhotonNetwork.CurrentRoom == null)
        {
            SwitchSky(index);
            return;
        }
        PhotonNetwork.CurrentRoom.SetCustomProperties(new Hashtable { { skyIndexKey, index } });
    }

    public override void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
    {
        if (propertiesThatChanged[skyIndexKey] is int index)
        {
            SwitchSky(index);
        }
    }

    void SwitchSky(int index)
    {
        currentIndex = index;
        // An index past the list keeps the current skybox but is still recorded and still drives
        // the skyline choice below.
        if (index < skyboxes.Count)
        {
            RenderSettings.skybox = skyboxes[index];
        }
        BostonSkylineHelper skyline = FindObjectOfType<BostonSkylineHelper>();
        if (skyline != null)
        {
            // Only nightIndex (2 by default) shows the night skyline; every other index, one past
            // the list included, shows the normal one.
            if (index == nightIndex)
            {
                skyline.ShowNightSkyline();
            }
            else
            {
                skyline.ShowNormalSkyline();
            }
        }
    }
}
