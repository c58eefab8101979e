/*
 * Moves the local player between networked rooms and their scenes, including shared rooms split
 * into numbered copies and private rooms reached by a short key. Every entry point sets isBusy and
 * the mode flags, then one coroutine caches the current scene and room, shuts down voice and
 * leaves the Photon room. The return to the master server then drives the rest through
 * OnConnectedToMaster, the lobby and room list callbacks, TrySwitchingRoom and OnJoinedRoom. Those
 * callbacks act only while isBusy is set, so network events outside a switch are ignored. A failed
 * join falls back to rejoining the previous room and scene.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Unity.RemoteConfig;

public class RoomSwitcher : MonoBehaviourPunCallbacks 
{
	public static RoomSwitcher instance;
	private string roomName, sceneName;
	private bool isBusy;
	private string prevSceneName, prevRoomName;
	private bool isResetting;
	/// <summary>
	/// Player count for each open, visible room name in the lobby list; rooms reported closed,
	/// hidden, removed or empty are dropped.
	/// </summary>
	private Dictionary<string, int> roomDictionary = new Dictionary<string, int>();
	/// <summary>
	/// Every room name seen in the lobby list, dropped once reported with zero players;
	/// JoinUniquePvtRoom checks it to avoid reusing a name.
	/// </summary>
	private List<string> completeRoomList = new List<string>();
	/// <summary>
	/// Marks numbered copies found full: slot i-1 is set to 1 for copy i, so at most 100 copies of
	/// one room can be suggested.
	/// </summary>
	private int[] dimensionFull = new int[100];
	/// <summary>
	/// Set by ShowJoinCreateUI; private room names are this prefix, a space, then the key.
	/// </summary>
	private string keyPrefix = "";
	private string pvtRoomTarget = "";

	public GameObject JoinStartPanel, JoinOnlyPanel;
	public TextMeshProUGUI actionText1;
	public TextMeshProUGUI actionText2;
	public TMP_InputField keyInputField;
	private bool joiningUserCreatedRoom;
	private bool creatingUserRoom;
	private bool ignoreDimensions;

	/// <summary>
	/// Half turn about the vertical axis, applied to the saved rotation by SetFlippedRot.
	/// </summary>
	Quaternion flip180 = Quaternion.Euler(Vector3.up*180);

	void Awake()
	{
		instance = this;
		isBusy = false;
	}

	void OnDestroy()
	{
		instance = null;
		JoinStartPanel = null;
		JoinOnlyPanel = null;
		actionText1 = null;
		actionText2 = null;
		keyInputField = null;
		isBusy = false;
	}

    // Start is called before the first frame update
    void Start()
    {
		HideJoinCreateUI();
    }

    /// <summary>
    /// Opens the private room panel and clears any earlier key. It stores the prefix and the scene
    /// that the join or create flow will load.
    /// </summary>
    public void ShowJoinCreateUI(string text1, string text2, string sN, string prefix)
    {
		keyInputField.SetTextWithoutNotify("");
		actionText1.text = text1;
		actionText2.text = text2;
		keyPrefix = prefix;
		sceneName = sN;
		JoinStartPanel.SetActive(true);
		JoinOnlyPanel.SetActive(false);
    }

	public void HideJoinCreateUI()
	{
		if (JoinStartPanel)
			JoinStartPanel.SetActive(false);
		if (JoinOnlyPanel)
			JoinOnlyPanel.SetActive(false);
	}

    /// <summary>
    /// Validation runs before the busy check, so an empty key shows a toast even during a switch.
    /// The target uses the same prefix, space and key form that JoinUniquePvtRoom creates, so a
    /// typed key reaches the room another player created.
    /// </summary>
    public void OnJoinPrivateRoomClicked()
    {
		string thisKey = keyInputField.text.Trim();
		if (string.IsNullOrEmpty(thisKey))
		{
			ToastManager.instance.showToast("Invalid input");
			return;
		}
		if (isBusy)
			return;
		LoadingIndicator.instance.ShowLoadingIndicator(true, "Loading...");
		pvtRoomTarget = keyPrefix + " " + thisKey;
		joiningUserCreatedRoom = true;
		creatingUserRoom = false;
		isBusy = true;
		StartCoroutine(ShutDownVoiceThenPhotonCoroutine());
	}

	public void OnStartPrivateRoomClicked()
	{
		if (isBusy)
			return;
		LoadingIndicator.instance.ShowLoadingIndicator(true, "Loading...");
		joiningUserCreatedRoom = false;
		creatingUserRoom = true;
		isBusy = true;
		StartCoroutine(ShutDownVoiceThenPhotonCoroutine());
	}

	/// <summary>
	/// Entry point for public rooms: rN is the base room name and sN the scene to load once joined.
	/// With ignoreDim true the exact name is joined; otherwise TrySwitchingRoom may pick a numbered
	/// copy. Occupancy is cleared so counts are rebuilt from the fresh lobby list.
	/// </summary>
	public void SwitchRoomTo(string rN, string sN, bool ignoreDim)
	{
		if (isBusy)
			return;
		ignoreDimensions = ignoreDim;
		joiningUserCreatedRoom = false;
		creatingUserRoom = false;
		roomDictionary.Clear();
		isBusy = true;
		LoadingIndicator.instance.ShowLoadingIndicator(true, "Loading...");
		roomName = rN;
		sceneName = sN;
		StartCoroutine(ShutDownVoiceThenPhotonCoroutine());
	}

	/// <summary>
	/// Leaving the room makes Photon return to the master server, which raises OnConnectedToMaster
	/// and continues the switch. With no current room, the target scene loads directly and no room
	/// is joined. The half-second real-time wait falls between the voice shutdown calls and leaving
	/// the room.
	/// </summary>
	IEnumerator ShutDownVoiceThenPhotonCoroutine()
	{
		CachePrevSceneRoom();

		// The pose is saved here, while the old scene and player are still loaded.
		if (EnvSceneReferences.instance.restartWhereYouLeft)
			SetCurrentPosRot();
		
		if (AgoraVoiceHelper.instance)
			AgoraVoiceHelper.instance.ShutDownEngine();

		if (BroadcastVoiceHelper.instance)
			BroadcastVoiceHelper.instance.ShutDownEngine();

		yield return new WaitForSecondsRealtime(0.5f);

		if (PhotonNetwork.CurrentRoom != null)
			PhotonNetwork.LeaveRoom(false);
		else
			SceneManager.LoadScene(sceneName);
	}


	public override void OnConnectedToMaster()
	{
		if (!isBusy)
			return;
		
		// With scene sync on, clients in the room follow the master client's LoadLevel call in
		// OnJoinedRoom.
		PhotonNetwork.AutomaticallySyncScene = true;

		// Private joins go straight to the named room; the other modes need the lobby room list.
		if (joiningUserCreatedRoom) {
			JoinThisRoom(pvtRoomTarget);
			return;
		}

		PhotonNetwork.JoinLobby();
	}

	/// <summary>
	/// Joins the named room or creates it with no player cap. A null or empty name sends no
	/// request, which is the case when ResetToPrevRoomScene has no previous room.
	/// </summary>
	void JoinCreateThisRoom(string thisRoom)
	{
		RoomOptions roomOptions = new Photon.Realtime.RoomOptions() {
			IsVisible = true, 
			IsOpen = true, 
			MaxPlayers = 0, 
			PublishUserId = true, 
			DeleteNullProperties= true, 
			PlayerTtl=2000
		};

		if (!string.IsNullOrEmpty(thisRoom))
			PhotonNetwork.JoinOrCreateRoom(thisRoom, roomOptions, PhotonNetwork.CurrentLobby);
	}

	void JoinThisRoom(string thisRoom)
	{
		if (!string.IsNullOrEmpty(thisRoom))
			PhotonNetwork.JoinRoom(thisRoom); 
	}
	
	/// <summary>
	/// Picks the room to join. An empty roomName means a scene-only switch. Otherwise there are
	/// three paths: the exact name when ignoreDimensions is set, the exact name under a
	/// remote-config occupancy cap when dimensions are off, or a numbered copy from
	/// SuggestADimension.
	/// </summary>
	void TrySwitchingRoom()
	{
		string roomKey = roomName;

		if (string.IsNullOrEmpty(roomKey))
		{
			if (!string.IsNullOrEmpty(sceneName))
				SceneManager.LoadScene(sceneName);
			return;
		}

		// Appends a fixed suffix, so clients with this AppManager flag set use different room
		// names from the rest.
		if (AppManager.instance.garranexOnly)
			roomKey += "GARRANEX";

		if (ignoreDimensions)
		{
			var roomOptions = new Photon.Realtime.RoomOptions() {
				IsVisible = true, 
				IsOpen = true, 
				MaxPlayers = 0, 
				PublishUserId = true, 
				DeleteNullProperties= true, 
				PlayerTtl=2000
			};

			if (!string.IsNullOrEmpty(roomKey) && !roomKey.Equals("dimError"))
				PhotonNetwork.JoinOrCreateRoom(roomKey, roomOptions, PhotonNetwork.CurrentLobby);
			else {
				ToastManager.instance.showToast($"Something went wrong joining {roomName}");
				LoadingIndicator.instance.ShowLoadingIndicator(false, true);
				isBusy = false;
			}
			return;
		}

		bool useDim = ConfigManager.appConfig.GetBool("useDimensions", true);

		int maxPerRoom;
		int roomOccupancy;

		if (!useDim)
		{
			// A config value below 2, including the default 0, becomes a cap of 200.
			maxPerRoom = (int)Mathf.Round(ConfigManager.appConfig.GetInt("playersPerDimension", 0));
			if (maxPerRoom < 2)
				maxPerRoom = 200;

			roomOccupancy = 0;

			if (roomDictionary.ContainsKey(roomKey))
				roomOccupancy = roomDictionary[roomKey];

			// Counts come from the last lobby list, so an unlisted room counts as 0. For example,
			// a cap of 200 with 200 listed players refuses the join and sends the player back to
			// the previous room.
			if (roomOccupancy >= maxPerRoom)
			{
				LoadingIndicator.instance.ShowLoadingIndicator(false, true);
				ToastManager.instance.showToast($"Too many concurrent users. Try later. {roomOccupancy}:{maxPerRoom}");
				LoadingIndicator.instance.ShowLoadingIndicator(false, true);
				ResetToPrevRoomScene();
				return;
			}

			var roomOptionsNoD = new Photon.Realtime.RoomOptions() {
				IsVisible = true, 
				IsOpen = true, 
				MaxPlayers = 0, 
				PublishUserId = true, 
				DeleteNullProperties= true, 
				PlayerTtl=2000
			};
			
			
			if (!string.IsNullOrEmpty(roomKey))
				PhotonNetwork.JoinOrCreateRoom(roomKey, roomOptionsNoD, PhotonNetwork.CurrentLobby);
			else {
				ToastManager.instance.showToast($"Something went wrong joining {roomName}");
				LoadingIndicator.instance.ShowLoadingIndicator(false, true);
				isBusy = false;
			}
			return;
		}
		
		roomKey = SuggestADimension(roomKey);

		var roomOptionsDim = new Photon.Realtime.RoomOptions() {
			IsVisible = true, 
			IsOpen = true, 
			MaxPlayers = 0, 
			PublishUserId = true, 
			DeleteNullProperties= true, 
			PlayerTtl=2000
		};

		if (!string.IsNullOrEmpty(roomKey) && !roomKey.Equals("dimError"))
			PhotonNetwork.JoinOrCreateRoom(roomKey, roomOptionsDim, PhotonNetwork.CurrentLobby);
		else {
			ToastManager.instance.showToast($"Something went wrong joining {roomName}");
			LoadingIndicator.instance.ShowLoadingIndicator(false, true);
			ResetToPrevRoomScene();
		}
	}

	/// <summary>
	/// When resetting, the player is back in the previous room and loads the previous scene
	/// locally. Otherwise only the master client calls LoadLevel; the other clients get the scene
	/// through AutomaticallySyncScene.
	/// </summary>
	public override void OnJoinedRoom()
	{
		if (!isBusy)
			return;

		if (isResetting)
		{
			SceneManager.LoadScene(prevSceneName);
			return;
		}

		if (EnvSceneReferences.instance.restartWhereYouLeft)
			SetFlippedRot();

		if (PhotonNetwork.IsMasterClient)
			PhotonNetwork.LoadLevel(sceneName);
	}

    /// <summary>
    /// A failure while already resetting gives up and loads the staging scene, so the fallback
    /// cannot repeat; any other failure starts the reset.
    /// </summary>
    public override void OnJoinRoomFailed(short returnCode, string message)
    {
		if (!isBusy)
			return;

		if (isResetting)
		{
			ToastManager.instance.showToast("Something went wrong. Heading back to base!");
			SceneManager.LoadScene("StagingScene");
			return;
		}

		ToastManager.instance.showToast($"Oops. You can't join that space.");
		ResetToPrevRoomScene();
    }

	/// <summary>
	/// Re-adds the entries in ascending numeric key order, so keys '10', '2' and '1' are re-added
	/// as '1', '2' and '10'. Every key must parse as an integer.
	/// </summary>
	void SortDimensionDict(Dictionary<string, int> dimensionDict)
	{
		var original = new Dictionary<string, int>(dimensionDict);
		var keys = new List<int>();

		foreach (var kvp in original)
		{
			keys.Add(int.Parse(kvp.Key));
		}

		keys.Sort();

		dimensionDict.Clear();

		for (int i = 0; i < keys.Count; i++)
		{
			string currentIndex = keys[i].ToString();

			dimensionDict.Add(currentIndex, original[currentIndex]);
		}
	}

	/// <summary>
	/// Only an empty lobby is handled here; when rooms exist, the switch continues from
	/// OnRoomListUpdate.
	/// </summary>
	public override void OnJoinedLobby()
	{
		if (!isBusy)
			return;

		if (PhotonNetwork.CountOfRooms == 0)
		{
			if (creatingUserRoom)
				StartCoroutine(JoinUniquePvtRoom());
			else
				TrySwitchingRoom();
			return;
		}
	}

	/// <summary>
	/// Applies the incremental room list to both caches, then continues a pending switch. Private
	/// joins stop here because they already joined directly from OnConnectedToMaster. Room creation
	/// picks a fresh key, and every other switch goes to TrySwitchingRoom.
	/// </summary>
	public override void OnRoomListUpdate(List<RoomInfo> roomList)
	{
		foreach (var thisItem in roomList)
		{
			if (thisItem.IsOpen && thisItem.IsVisible && (!thisItem.RemovedFromList))
			{
				if (roomDictionary.ContainsKey(thisItem.Name))
				{
					roomDictionary[thisItem.Name] = thisItem.PlayerCount;
					if (thisItem.PlayerCount == 0)
						roomDictionary.Remove(thisItem.Name);
				}
				else					
					roomDictionary.Add(thisItem.Name, thisItem.PlayerCount);
			}
			else
				roomDictionary.Remove(thisItem.Name);

			if (completeRoomList.Contains(thisItem.Name))
			{
				if (thisItem.PlayerCount == 0)
					completeRoomList.Remove(thisItem.Name);
			}
			else
				completeRoomList.Add(thisItem.Name);
		}

		if (!isBusy || joiningUserCreatedRoom)
			return;

		if (creatingUserRoom)
		{
			StartCoroutine(JoinUniquePvtRoom());
			return;
		}

		TrySwitchingRoom();
	}

	IEnumerator JoinUniquePvtRoom()
	{
		// Retries with a new 5-character key, waiting one frame per retry, until the name is not
		// among the rooms seen. Join-or-create still enters an existing room with that name if it
		// was never listed.
		string tempRoomName = keyPrefix + " " + GARRANEXUtils.GenerateShortKey(5);
		while(completeRoomList.Contains(tempRoomName))
		{
			tempRoomName = keyPrefix + " " + GARRANEXUtils.GenerateShortKey(5);
			yield return null;
		}
		JoinCreateThisRoom(tempRoomName);
	}

	/// <summary>
	/// Returns 'base N' for the lowest listed copy under the cap, otherwise the lowest copy number
	/// not marked full, otherwise 'dimError'. A key qualifies when removing the base name leaves an
	/// integer. Example: base 'Hall', cap 200, 'Hall 1'=200 and 'Hall 2'=15 marks copy 1 full and
	/// returns 'Hall 2'. With only 'Hall 1'=200 listed, the scan returns 'Hall 2'.
	/// </summary>
	string SuggestADimension(string thisRoomName)
	{
		var foundRooms = roomDictionary.Where(i => {
			if (i.Key.Contains(thisRoomName))
			{
				if (int.TryParse(i.Key.Replace(thisRoomName, "").Trim(), out int index))
					return true;
				else
					return false;
			} 
			else 
				return false;
		}
		).ToDictionary(i=>i.Key.Replace(thisRoomName, "").Trim(), i=>i.Value);

		System.Array.Clear(dimensionFull, 0, dimensionFull.Length);
		
		int maxPerRoom = (int)Mathf.Round(ConfigManager.appConfig.GetInt("playersPerDimension", 200));

		// Debug builds keep a config cap below 2; other builds replace it with 200.
		if (maxPerRoom < 2 && !Debug.isDebugBuild)
			maxPerRoom = 200;

		SortDimensionDict(foundRooms);

		foreach (var kp in foundRooms)
		{
			int roomOccupancy = kp.Value;
			var roomId = kp.Key;
			if (roomOccupancy < maxPerRoom)
			{
				var suggestedRoom = thisRoomName + " " + roomId;
				return suggestedRoom;
			}
			else
			{
				if (int.TryParse(roomId, out int index))
					dimensionFull[index-1] = 1;
				else
					GARRANEXDebug.Log($"Cannot parse room key {roomId}");
			}
		}
		
		for (int i = 0; i < dimensionFull.Length; i++)
		{
			if (dimensionFull[i] != 1)
			{
				var suggestedRoom = thisRoomName + " " + (i+1).ToString();
				return suggestedRoom;
			}
		}

		return "dimError";
	}

	void CachePrevSceneRoom()
	{
		prevSceneName = SceneManager.GetActiveScene().name;
		prevRoomName = PhotonNetwork.CurrentRoom?.Name;
	}

	void SetCurrentPosRot()
	{
		var t = PlayerAnimationManager.instance.transform;
		// Position and rotation are keyed by the scene being left, with the position raised 0.1
		// units.
		AppManager.instance.positionCache[prevSceneName] = t.position + (Vector3.up) * 0.1f;
		AppManager.instance.rotationCache[prevSceneName] = t.rotation;
	}

	/// <summary>
	/// Runs after joining; it turns the rotation cached under the previous scene name half around
	/// its up axis.
	/// </summary>
	void SetFlippedRot()
	{
		if (EnvSceneReferences.instance.rotateWhereYouLeft)
			AppManager.instance.rotationCache[prevSceneName] *= flip180;
	}

	/// <summary>
	/// isResetting makes OnJoinedRoom load the cached scene and makes OnJoinRoomFailed stop at the
	/// staging scene. The mode flags are cleared before joining the previous room.
	/// </summary>
	void ResetToPrevRoomScene()
	{
		isResetting = true;
		ignoreDimensions = false;
		joiningUserCreatedRoom = false;
		creatingUserRoom = false;
		JoinCreateThisRoom(prevRoomName);
	}
}
