/*
 * Drives the staging screen's path into a shared Photon room. Start applies region and logging
 * settings from remote config, then either enables the GO button at once for forced single-player
 * or starts connecting. OnConnectedToMaster or ConnectToPhoton enforces a global player cap and
 * joins the lobby. The lobby callbacks keep roomDictionary in step with the room list and call
 * ReadyToGo, which stops the dots animation and enables the button. GoClicked then loads the scene
 * locally, joins one fixed room, or picks a numbered dimension through SuggestADimension, and
 * OnJoinedRoom has the master client load the scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

//Custom
using Photon.Realtime;
using TMPro;
using UnityEngine.UI;
using Photon.Pun;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using Unity.RemoteConfig;
using System;
using System.Linq;
using Managers;

public class PhotonStagingHelper : MonoBehaviourPunCallbacks
{

	/// <summary>
	/// Set in Awake and cleared in OnDestroy; PlayerInitScript treats a non-null value as meaning
	/// it is running while this screen exists and skips its avatar setup.
	/// </summary>
	public static PhotonStagingHelper instance;

	/// <summary>
	/// Maps room name to the last reported player count; it is built up across OnRoomListUpdate
	/// calls and read by GoClicked and SuggestADimension.
	/// </summary>
	private Dictionary<string, int> roomDictionary = new Dictionary<string, int>();
	/// <summary>
	/// One slot per dimension number: slot i set to 1 means dimension i+1 is at or over the cap, so
	/// dimension numbers run from 1 to 100.
	/// </summary>
	private int[] dimensionFull = new int[100];
	private string targetScene = "MainCourtDemo";
	private string targetRoomName = "MainCourtDemo";
	public Button GoButton;
	public TextMeshProUGUI buttonLoadingText;
	public TextMeshProUGUI buttonLabel;
	public GameObject observerModeText;
	
	private Coroutine buttonCoroutine;
	private Coroutine testCoroutine;


	/// <summary>
	/// Seeds roomDictionary with sample rooms: the base name followed directly by 7 down to 1, all
	/// at 50 players except number 2 (i = 5) at 15, plus Nova1, Nova2, Nova4 and Nova5 at 60. Add
	/// throws if any of these keys is already present.
	/// </summary>
	void CreateFakeRoomDict()
	{
		for (int i = 0; i < 7; i++)
		{
			if (i != 5)
				roomDictionary.Add(targetRoomName + (7 - i).ToString(), 50);
			else
				roomDictionary.Add(targetRoomName + (7 - i).ToString(), 15);
		}
		for (int i = 0; i < 5; i++)
		{
			if (i != 2)
				roomDictionary.Add(targetRoomName + "Nova" + (i + 1).ToString(), 60);
		}
	}

	void Awake()
	{
		instance = this;		
	}

	void OnDestroy()
    {
		instance = null;
		GoButton = null;
		buttonLabel = null;
		buttonLoadingText = null;
		observerModeText = null;
		StopAllCoroutines();
		
		
	}
	void Start()
	{
		// These settings are written before ConnectToPhoton below so that ConnectUsingSettings
		// picks them up; the region falls back to asia when the config has no value.
		PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion = ConfigManager.appConfig.GetString("photonRegion", "asia");
		if (ConfigManager.appConfig.GetBool("punLogs", false) == true)
        {
			PhotonNetwork.PhotonServerSettings.AppSettings.NetworkLogging = ExitGames.Client.Photon.DebugLevel.ALL;
			PhotonNetwork.PhotonServerSettings.PunLogging = PunLogLevel.Full;

		} else
        {
			PhotonNetwork.PhotonServerSettings.AppSettings.NetworkLogging = ExitGames.Client.Photon.DebugLevel.OFF;
			PhotonNetwork.PhotonServerSettings.PunLogging = PunLogLevel.ErrorsOnly;
		}
		
		GoButton.interactable = false;
		AppManager.instance.singlePlayerMode = false;

		buttonLabel.text = "GO!";
		buttonLoadingText.text = "";
		
		// Forced single-player never connects: the button is enabled at once and GoClicked takes
		// its scene-loading branch. Otherwise the button stays disabled until ReadyToGo runs from
		// a lobby callback.
		if (ConfigManager.appConfig.GetBool("forceSinglePlayer", false) == true)
        {
			observerModeText.SetActive(true);
			AppManager.instance.singlePlayerMode = true;
			GoButton.interactable = true;
		} else
        {
			Debug.Log("Will connect to photon from start");
			buttonCoroutine = StartCoroutine(GoButtonLoadingEffect());
			ConnectToPhoton();
		}
	}
	void Update()
	{
		
		
		
	}


	/// <summary>
	/// Shows one, two, then three dots 0.2 s apart, then a blank for 0.2 s, and repeats. It uses
	/// real time so timeScale cannot freeze it, and it loops until ReadyToGo stops it or the object
	/// is destroyed.
	/// </summary>
	IEnumerator GoButtonLoadingEffect()
    {
		Debug.Log("Gobutton loading effect started");

		buttonLabel.text = "";
		buttonLoadingText.text = "";
       
            int count = 0;
            while (true)
            {
                count++;
                buttonLoadingText.text += ".";
                yield return new WaitForSecondsRealtime(0.2f);

                if (count >= 3)
                {
                    count = 0;
                    buttonLoadingText.text = "";
                    yield return new WaitForSecondsRealtime(0.2f);
                }
            }

        
	}

	/// <summary>
	/// An already-connected client does not receive OnConnectedToMaster again, so this branch
	/// repeats that callback's cap check, scene sync and serialization setup before joining the
	/// lobby; when not connected, the callback does that work once connected.
	/// </summary>
	void ConnectToPhoton()
    {
		if (PhotonNetwork.IsConnected)
		{
			//IF right after logging out and logging back in
			Debug.Log("Photon is already connected");
			if (CheckTooManyPlayers() == true)
            {
				ToastManager.instance.showToast("We're at capacity. Please try again later.");
				PhotonNetwork.Disconnect();
				return;

			}

			PhotonNetwork.AutomaticallySyncScene = true;
			PhotonNetwork.GARRANEXSetSendSerializationPeriod(50);
			Debug.Log("Already connected - joining lobby");
			PhotonNetwork.JoinLobby();
		}
        else
        {
			Debug.Log("Photon will connect using settings");
            PhotonNetwork.ConnectUsingSettings();
        }
		
	}

	/// <summary>
	/// Returns true only when a cap is in force and Photon's player count reaches it. Any
	/// configured value under 100, including the default 0, becomes -100 and turns the check off.
	/// For example, a cap of 150 with 150 players online returns true, and with 149 it returns
	/// false.
	/// </summary>
	bool CheckTooManyPlayers()
    {
		int globalCap = (int)Mathf.Floor(ConfigManager.appConfig.GetInt("globalUserCap", 0));

		if (globalCap < 100)
        {
			globalCap = -100;
        }

		//kill switch is less than 0
		if (globalCap <= 0)
        {
			return false;
		}

        if (PhotonNetwork.CountOfPlayers >= globalCap)
        {
			return true;
        }

		return false;

	}

    /// <summary>
    /// Shows a toast for every cause, including the disconnects this class starts itself when at
    /// capacity or when entering single-player.
    /// </summary>
    public override void OnDisconnected(DisconnectCause cause)
    {
        //Shows a lot when photondisconnect is called when etnering a scene
        ToastManager.instance.showToast("Disconnected. " + cause.ToString());
        
		
    }
    public override void OnConnectedToMaster()
    {
		Debug.Log("Staging connected to master");


		// AutomaticallySyncScene is on before any room is joined because OnJoinedRoom relies on it
		// to bring non-master clients into the scene the master loads.
		PhotonNetwork.AutomaticallySyncScene = true;
		PhotonNetwork.GARRANEXSetSendSerializationPeriod(50);


		
		if (CheckTooManyPlayers() == false)
        {
			Debug.Log("OnConnMas will join lobby");
			PhotonNetwork.JoinLobby();
		}
        else
        {
			ToastManager.instance.showToast("We're at capacity. Please try again later.");
			PhotonNetwork.Disconnect();
		}
		
    }
    public override void OnJoinedLobby()
    {
		Debug.Log("Joined lobby");
		// With no rooms on the server, no room list change may arrive, so the button is enabled
		// here instead of waiting for OnRoomListUpdate.
		if (PhotonNetwork.CountOfRooms == 0)
        {
			Debug.Log("Joined lobby got zero rooms - will call rtg");
			ReadyToGo();
		}
		

	}
    public override void OnRoomListUpdate(List<RoomInfo> roomList)
    {

        Debug.Log("OnRoomList updated");
        // Entries that are closed, hidden or removed are dropped. A known room whose count falls
        // to 0 is dropped too, while a room first seen with 0 players is still added. Rooms
        // missing from this update keep their last count.
        foreach (RoomInfo ri in roomList)
        {
			if (ri.IsOpen == true && ri.IsVisible == true && ri.RemovedFromList != true)
            {
				if (roomDictionary.ContainsKey(ri.Name) == true)
                {
					roomDictionary[ri.Name] = ri.PlayerCount;
					if (ri.PlayerCount == 0)
                    {
						roomDictionary.Remove(ri.Name);
					}
                }
				else
                {
					roomDictionary.Add(ri.Name, ri.PlayerCount);
				}
				
			}
			else
            {
				roomDictionary.Remove(ri.Name);
			}
			
        }
		Debug.Log("Will call ready to go from Onroomlist");
		// Runs after every update, so the button and nickname are set again each time the list
		// changes.
		ReadyToGo();
	}

	/// <summary>
	/// Rebuilds the dictionary by re-adding its entries in ascending numeric key order, which the
	/// caller's foreach then walks; for example, keys 10, 2, 1 come back as 1, 2, 10. Every key
	/// must parse as an int and read back unchanged through ToString, which SuggestADimension's
	/// filter ensures, or the lookup in the loop fails.
	/// </summary>
	void SortDimensionDict(Dictionary<string, int> dimensionDict)
    {
		Dictionary<string, int> tempDict = new Dictionary<string, int>(dimensionDict);
		List<int> keyList = new List<int>();
		
		foreach (KeyValuePair<string, int> pair in tempDict)
        {
			keyList.Add(int.Parse(pair.Key));
		}

		keyList.Sort();
		dimensionDict.Clear();

		for (int i = 0; i < keyList.Count; i++)
        {
			string keyString = keyList[i].ToString();
			dimensionDict.Add(keyString, tempDict[keyString]);
		}

		Debug.Log(dimensionDict.ToStringFull());
	}

	string SuggestADimension(string thisRoomName)
    {
		// Cleared on each call, since fullness is recomputed from the current dictionary.
		Array.Clear(dimensionFull, 0, dimensionFull.Length);

		// Keeps only rooms whose name, with the base name removed and trimmed, is a plain number
		// from 1 to 100 with no leading zeros or sign, and keys them by that number. Both
		// "MainCourtDemo 3" and "MainCourtDemo3" give key 3, while names like Nova1 are skipped.
		var filteredDict = roomDictionary
			.Where(i => i.Key.Contains(thisRoomName) && int.TryParse(i.Key.Replace(thisRoomName, "").Trim(), out int n)
				&& n >= 1 && n <= dimensionFull.Length && n.ToString() == i.Key.Replace(thisRoomName, "").Trim())
			.ToDictionary(i => i.Key.Replace(thisRoomName, "").Trim(), i => i.Value);

		// The config default is 200. Outside debug builds, anything below 2 is raised to 200,
		// while debug builds keep the configured value, so a cap of 1 there sends each player to a
		// new dimension.
		int playerCap = (int)Mathf.Round(ConfigManager.appConfig.GetInt("playersPerDimension", 200));
		//Define a minimum room cap. Can't be less than 2.
		if (playerCap < 2 && Debug.isDebugBuild == false)
        {
			playerCap = 200;
        }

		SortDimensionDict(filteredDict);

		// Returns the lowest-numbered listed dimension still under the cap and marks full ones on
		// the way. With a cap of 200, {1:200, 2:150} returns "MainCourtDemo 2", while {1:200,
		// 2:200} falls through to the loop below, which returns "MainCourtDemo 3".
		foreach (KeyValuePair<string, int> pair in filteredDict)
        {
			if (pair.Value < playerCap)
            {
				return thisRoomName + " " + pair.Key;
			} else
            {
				if (int.TryParse(pair.Key, out int value) == true && value >= 1 && value <= dimensionFull.Length)
					dimensionFull[value - 1] = 1;
				else
					GARRANEXDebug.Log("Cannot parse room key " + pair.Key);
			}
        }

		// The first number not marked full is free, either because no room with that number is
		// listed or because it was removed at zero players; it is named with a space before the
		// number. If all 100 are full, "dimError" is returned and GoClicked reports a failure.
		for (int i = 0; i < dimensionFull.Length; i++)
        {
			if (dimensionFull[i] != 1)
            {
				return thisRoomName + " " + (i+1).ToString();
            }
					
        }

		return "dimError";


	}

	/// <summary>
	/// Called from OnJoinedLobby and on every room list update, so it may run several times. It
	/// stops the dots, enables the button and sets the nickname that PlayerInitScript later shows
	/// on this player's name tag; in autoTest mode, each call also schedules an automatic GO.
	/// </summary>
	void ReadyToGo()
	{
		StopCoroutine(buttonCoroutine);
		GoButton.interactable = true;
		buttonLabel.text = "GO!";
		buttonLoadingText.text = "";
		if (AppManager.instance.skipAuth == true)
		{
			PhotonNetwork.NickName = "Jane Doe";
		}
		else
		{
			PhotonNetwork.NickName = FirebaseManager.instance.userInfoManager.GetNickName();
		}


		if (AppManager.instance.autoTest == true)
			StartCoroutine(ProceedWithDelay());

	}

	/// <summary>
	/// Always returns true, so GoClicked proceeds past its access check.
	/// </summary>
	bool HasAccess()
    {

		return true;
		
    }
	
	/// <summary>
	/// In autoTest mode, picks an avatar, waits one real-time second, then presses GO.
	/// </summary>
	IEnumerator ProceedWithDelay()
    {
		AvatarRenderer.instance.SuggestAnAvatar();
		yield return new WaitForSecondsRealtime(1.0f);
		GoClicked();

	}

	/// <summary>
	/// The mic check comes first, so a failed check leaves the button untouched. After it, the
	/// button is disabled so repeated clicks cannot start a second join, and every failure branch
	/// below enables it again.
	/// </summary>
	public void GoClicked()
	{
		if (MicCheckHelper.instance != null)
        {
			if (MicCheckHelper.instance.CheckMic() == false)
				return;
		}

		GoButton.interactable = false;
		AvatarRenderer.instance.OnGoClicked();

		if (HasAccess() == false)
		{
			GoButton.interactable = true;
			return;
		}
		
		LoadingIndicator.instance.ShowLoadingIndicator(true, "Loading...");

		// Single-player drops any Photon connection before loading the scene directly; that
		// disconnect raises the OnDisconnected toast.
		if (ConfigManager.appConfig.GetBool("forceSinglePlayer", false) == true || AppManager.instance.singlePlayerMode == true)
        {

			if (PhotonNetwork.IsConnected)
				PhotonNetwork.Disconnect();

			SceneManager.LoadScene(targetScene);
			return;
		}
        
		string roomToJoin = targetRoomName;

		// garranexOnly users go to a separate room, or separate dimensions, whose base name ends
		// in GARRANEX.
		if (AppManager.instance.garranexOnly == true)
        {
			roomToJoin = targetRoomName + "GARRANEX";
		}

		// Single-room mode checks the whole count of the one named room against
		// playersPerDimension, whose default here is 0 and so becomes 200. For example, 200
		// players already listed blocks the join with a toast ending in 200:200.
		if (ConfigManager.appConfig.GetBool("useDimensions", true) == false)
        {
			int playerCap = (int)Mathf.Round(ConfigManager.appConfig.GetInt("playersPerDimension", 0));
			if (playerCap < 2)
				playerCap = 200; 

			int currentPlayerCount = 0;
			if (roomDictionary.ContainsKey(roomToJoin) == true)
			{
				currentPlayerCount = roomDictionary[roomToJoin];
			}
			if (currentPlayerCount >= playerCap)
			{
				LoadingIndicator.instance.ShowLoadingIndicator(false, true);
				ToastManager.instance.showToast("Too many concurrent users. Try later. " + currentPlayerCount + ":" + playerCap);
				GoButton.interactable = true;
			}
			else
			{
				//Successful instantiation
				RoomOptions roomOptions = new RoomOptions()
				{
					IsVisible = true,
					IsOpen = true,
					MaxPlayers = 0,
					PublishUserId = true,
					DeleteNullProperties = true,
					PlayerTtl = 2000


				};





				// The room is created with MaxPlayers 0, which gives it no Photon player limit, so
				// the check above is the only cap; PlayerTtl keeps a dropped player's slot for
				// 2000 ms.
				if (!string.IsNullOrEmpty(roomToJoin))
				{

					PhotonNetwork.JoinOrCreateRoom(roomToJoin, roomOptions, PhotonNetwork.CurrentLobby);
				}
				else
				{
					LoadingIndicator.instance.ShowLoadingIndicator(false, true);
					ToastManager.instance.showToast("Something went wrong joining a room.");
					GoButton.interactable = true;
				}

			}

			return;
		}

		//Else go modular

		roomToJoin = SuggestADimension(roomToJoin);

		Debug.Log("Room name " + roomToJoin);

		// Uses the same options as single-room mode but without PlayerTtl; capacity is enforced
		// only through the dimension SuggestADimension chose.
		RoomOptions roomOptionsDim = new RoomOptions()
		{
			IsVisible = true,
			IsOpen = true,
			MaxPlayers = 0,
			PublishUserId = true,
			DeleteNullProperties = true

		};

		if (!string.IsNullOrEmpty(roomToJoin) && !roomToJoin.Equals("dimError"))
		{

			PhotonNetwork.JoinOrCreateRoom(roomToJoin, roomOptionsDim, PhotonNetwork.CurrentLobby);
		}
		else
		{
			LoadingIndicator.instance.ShowLoadingIndicator(false, true);
			ToastManager.instance.showToast("Something went wrong joining a room.");
			GoButton.interactable = true;
		}






	}


	/// <summary>
	/// Only the master client loads the scene; AutomaticallySyncScene, set before joining, makes
	/// the other clients follow.
	/// </summary>
	public override void OnJoinedRoom()
	{
		GoButton.interactable = true;
        ToastManager.instance.showToast("Entering the virtual space...");
        if (PhotonNetwork.IsMasterClient)
        {
			
			PhotonNetwork.LoadLevel(targetScene);
        }
	}

	/// <summary>
	/// Tries again straight away through GoClicked, which rebuilds the room choice from the current
	/// roomDictionary, so each failure starts another attempt.
	/// </summary>
	public override void OnJoinRoomFailed(short returnCode, string message)
	{
		GoButton.interactable = true;
		ToastManager.instance.showToast(string.Format("Failure to launch - {0}. Trying again...", returnCode));
		GoClicked();

	}

	/// <summary>
	/// Sets the flag GoClicked checks, so it loads the scene without Photon.
	/// </summary>
	public void LaunchSinglePlayer()
    {
		AppManager.instance.singlePlayerMode = true;
		GoClicked();
	}
}
