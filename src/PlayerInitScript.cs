/*
 * Sets up each spawned avatar. Awake does nothing when the staging helper exists or a proxy player
 * is being built; otherwise it counts the player and branches three ways. A remote multiplayer
 * avatar gets a name tag, marker, positional audio registration and scene parenting, then returns.
 * A local one gets layers, a hidden name tag, a positional audio helper and a published colour
 * category. In single-player, the PhotonView is removed. Local and single-player avatars then get
 * the audio listener, camera targets and animation manager, and in Start a CharacterController,
 * while Start colours remote name tags from the owner's category.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


using Photon.Pun;
using Photon.Realtime;
using CodeStage.AntiCheat.Storage;
using TMPro;
using ExitGames.Client.Photon;
using Managers;

public class PlayerInitScript : MonoBehaviourPunCallbacks
{

	private PhotonView thisPV;
	private GARRANEXPlayerSyncScript thisGARRANEXSyncer;
	private CharacterController thisCC;

	public GameObject playerNameObj;
	private SpriteRenderer sR;
	private SpeechIndicatorHelper thisSpeechIndicatorHelper;


	/// <summary>
	/// Used for the CharacterController shape set in Start: a 1.5 m capsule centred 0.8 m up spans
	/// from 0.05 m to 1.55 m above the root.
	/// </summary>
	private float colliderHeight = 1.5f;
	private float colliderRad = 0.3f;
	private float colliderY = 0.8f;


	/// <summary>
	/// Uses the same early exits as Awake, so RemovePlayer runs only for avatars that AddPlayer
	/// counted.
	/// </summary>
	void OnDestroy()
    {
		sR = null;
		thisPV = null;
		thisGARRANEXSyncer = null;
		thisCC = null;
		playerNameObj = null;


		if (PhotonStagingHelper.instance != null)
			return;
		if (LargeAudiHelper.instance != null && LargeAudiHelper.instance.creatingProxyPlayer == true)
			return;
		if (NetworkedPlayerCounter.instance != null)
        {
			NetworkedPlayerCounter.instance.RemovePlayer();
		}
    }

	void Awake()
	{

		if (PhotonStagingHelper.instance != null)
			return;

		// Fetched before the proxy check, so thisPV is set even for proxy players whose remaining
		// setup is skipped.
		thisPV = gameObject.GetComponent<PhotonView>();


		if (LargeAudiHelper.instance != null && LargeAudiHelper.instance.creatingProxyPlayer == true)
			return;

		if (NetworkedPlayerCounter.instance != null)
        {
			NetworkedPlayerCounter.instance.AddPlayer();
		}

		int playerLayer = LayerMask.NameToLayer("Player");

		if (AppManager.instance.singlePlayerMode == false)
        {
			// The sync script is added to every networked avatar; only the local one joins the
			// default interest group.
			thisGARRANEXSyncer = gameObject.AddComponent<GARRANEXPlayerSyncScript>();
			if (thisPV.IsMine)
				thisGARRANEXSyncer.ChangeMyInterestGroup(GARRANEXPlayerSyncScript.defaultInterestGroup, true);

			// With its observed list emptied and search set to Manual, the view observes nothing
			// unless a component is registered later; its updates are sent unreliably.
			thisPV.ObservedComponents.Clear();
			thisPV.observableSearch = PhotonView.ObservableSearch.Manual;
			
			thisPV.Synchronization = ViewSynchronization.Unreliable;
			if (thisPV.IsMine != true)
			{
				// Remote avatars go on the otherPlayer layer and carry a visible name tag 2.2 m
				// above their root, with the tag background widened to the text's preferred width
				// plus 0.1.
				gameObject.layer = LayerMask.NameToLayer("otherPlayer");
				GameObject playerNamePrefab = AppManager.instance.playerNamePrefabRef;
				playerNameObj = Instantiate(playerNamePrefab);
				playerNameObj.name = "playerNameObj";
				playerNameObj.transform.SetParent(transform, false);
				playerNameObj.transform.localPosition = new Vector3(0f, 2.2f, 0f);
				TextMeshPro playerNameText = playerNameObj.transform.Find("playerNameText (TMP)").GetComponent<TextMeshPro>();
				playerNameText.text = photonView.Owner.NickName;
				float bgNewWidth = playerNameText.preferredWidth + 0.1f;

				thisSpeechIndicatorHelper = playerNameObj.GetComponent<SpeechIndicatorHelper>();
				sR = thisSpeechIndicatorHelper.backgroundSpriteR;
				sR.size = new Vector2(bgNewWidth, sR.size.y);
				thisSpeechIndicatorHelper.ResizeIndicator();
				playerNameObj.layer = LayerMask.NameToLayer("SuperSmall");
				thisGARRANEXSyncer.playerNameObjRef = playerNameObj;
				thisGARRANEXSyncer.thisSpeechIndicatorScript = thisSpeechIndicatorHelper;

				// Registration happens now, again after 1 s, and then every 3 s while the avatar
				// exists. The null checks let these calls pass while no LocalPosAudioHelper
				// exists, and the repeats register this view once one does.
				if (LocalPosAudioHelper.instance != null)
					LocalPosAudioHelper.instance.AddToCurrentMembers(photonView);
				
				StartCoroutine(AddToPosAudioHelperWithDelay());

				float otherMarkerScale = EnvSceneReferences.instance != null ? EnvSceneReferences.instance.otherMarkerScale : 1;
				GameObject otherPlayerNavMarker = Instantiate(AppManager.instance.otherPlayerMarkerPrefab);
				otherPlayerNavMarker.transform.SetParent(transform, false);
				otherPlayerNavMarker.transform.localPosition = new Vector3(0f, 49f, 0f);
				otherPlayerNavMarker.transform.localScale = new Vector3(otherMarkerScale, otherMarkerScale, otherMarkerScale);



				// Keeps its world position when moved under the shared container.
				if (EnvSceneReferences.instance != null && EnvSceneReferences.instance.otherPlayerContainer != null)
				{
					transform.SetParent(EnvSceneReferences.instance.otherPlayerContainer, worldPositionStays: true);
				}


				if (ImposterThresholdHelper.instance != null)
					ImposterThresholdHelper.instance.SetImposterForThisCoroutine(transform);

				// Remote avatars stop here and get no audio listener, camera target, animation
				// manager or, in Start, CharacterController.
				return;

			}
			else
			{
				// Every child, including inactive ones, is put on the Player layer.
				gameObject.layer = playerLayer;
				Transform[] trans = gameObject.GetComponentsInChildren<Transform>(true);
				foreach (Transform t in trans)
				{
					t.gameObject.layer = playerLayer;
				}

				GameObject playerNamePrefab = AppManager.instance.playerNamePrefabRef;
				playerNameObj = Instantiate(playerNamePrefab);
				playerNameObj.name = "playerNameObj";
				playerNameObj.transform.SetParent(transform, false);
				playerNameObj.transform.localPosition = new Vector3(0f, 2.2f, 0f);
				TextMeshPro playerNameText = playerNameObj.transform.Find("playerNameText (TMP)").GetComponent<TextMeshPro>();
				playerNameText.text = photonView.Owner.NickName;
				float bgNewWidth = playerNameText.preferredWidth + 0.1f;

				thisSpeechIndicatorHelper = playerNameObj.GetComponent<SpeechIndicatorHelper>();
				sR = thisSpeechIndicatorHelper.backgroundSpriteR;
				sR.size = new Vector2(bgNewWidth, sR.size.y);
				thisSpeechIndicatorHelper.ResizeIndicator();
				playerNameObj.layer = LayerMask.NameToLayer("SuperSmall");

				if (EnvSceneReferences.instance != null)
					EnvSceneReferences.instance.localPlayerNameObj = playerNameObj;

				thisGARRANEXSyncer.thisSpeechIndicatorScript = thisSpeechIndicatorHelper;
				// The local player's own tag is built so the speech indicator and SetColorIndex
				// have a sprite to use, but it stays hidden.
				playerNameObj.SetActive(false);
				MakeLocalPosAudioHelper();
				SetColorIndex();
			}

		}
		else
		{
			// Removed in single-player; Start checks singlePlayerMode before photonView, so the
			// removed view is not read there.
			DestroyImmediate(thisPV);
			gameObject.layer = playerLayer;
			Transform[] trans = gameObject.GetComponentsInChildren<Transform>(true);
			foreach (Transform t in trans)
			{
				t.gameObject.layer = playerLayer;
			}
		}
		
		gameObject.AddComponent<AudioListener>();
		
		// EnvSceneReferences.instance is read without a null check here, so any scene that spawns
		// a local or single-player avatar needs one.
		float markerScale = EnvSceneReferences.instance.playerMarkerScale;
		GameObject navMarker = Instantiate(AppManager.instance.playerMarkerPrefab);
		navMarker.transform.SetParent(transform, false);
		navMarker.transform.localPosition = new Vector3(0f, 50f, 0f);
		navMarker.transform.localScale = new Vector3(markerScale, markerScale, markerScale);

		if (MinimapCamScript.instance != null)
		{
			MinimapCamScript.instance.playerRef = transform;

		}

		if (AgoraMultiChannelHelper.instance != null)
		{
			AgoraMultiChannelHelper.instance.target = transform;
		}

		if (ThirdPersonCamera.CameraController.instance != null)
		{
			ThirdPersonCamera.CameraController.instance.target = transform;
		}



		// In autoTest mode, the animation manager ignores player input and is handed to
		// AutoModeHelper.
		PlayerAnimationManager pAM = gameObject.AddComponent<PlayerAnimationManager>();

		if (AppManager.instance.autoTest == true && AutoModeHelper.instance != null)
		{
			AutoModeHelper.instance.myPlayerAnimator = pAM;
			pAM.processInputs = false;


		}


	}

	IEnumerator AddToPosAudioHelperWithDelay()
    {
		yield return new WaitForSecondsRealtime(1f);
		if (LocalPosAudioHelper.instance != null)
			LocalPosAudioHelper.instance.AddToCurrentMembers(photonView);

		StartCoroutine(MakeSurePosAudioHelperKnows());
	}

	IEnumerator MakeSurePosAudioHelperKnows()
	{
		while (true)
		{
			yield return new WaitForSecondsRealtime(3f);
			if (LocalPosAudioHelper.instance != null)
				LocalPosAudioHelper.instance.AddToCurrentMembers(photonView);

		}
    }



	/// <summary>
	/// Remote avatars read the owner's colour category now and once more after a random whole wait
	/// of 4 to 9 s, which catches a property that arrives after spawn.
	/// </summary>
	private void	Start()
	{
		if (AppManager.instance.singlePlayerMode == false && photonView.IsMine == false)
        {
            StartCoroutine(UpdateNameColorWithDelay());
			UpdateMyNameColor(); //Startup assignment
			return;
		}

		//if its mine
		thisCC = gameObject.AddComponent<CharacterController>();
        thisCC.height = colliderHeight;
        thisCC.radius = colliderRad;
        thisCC.center = new Vector3(0, colliderY);
        thisCC.slopeLimit = 70f;
        thisCC.stepOffset = 0.5f;

	}

	/// <summary>
	/// Publishes the local user's category under custom property key c for remote copies to read.
	/// Users skipping auth are Guest, and an empty or unlisted category becomes default, so Guest
	/// itself falls back to default unless playerColorCodes lists it.
	/// </summary>
	void SetColorIndex()
	{

		if (photonView.IsMine == false)
			return;

		string userCat = "Guest";
		if (AppManager.instance.skipAuth == false)
		{
			userCat = FirebaseManager.instance.userInfoManager.GetUserCategory();
		}

        if (string.IsNullOrEmpty(userCat))
        {
			userCat = "default";
		}

		if (AppManager.instance.playerColorCodes.ContainsKey(userCat) == false)
		{
			userCat = "default";
		}

        ExitGames.Client.Photon.Hashtable playerProps = new ExitGames.Client.Photon.Hashtable();
		playerProps.Add("c", userCat);
		PhotonNetwork.LocalPlayer.SetCustomProperties(playerProps);
		// sR is set only when the name tag was built in multiplayer.
		if (sR != null)
			sR.color = AppManager.instance.playerColorCodes[userCat];
		
	}

	IEnumerator UpdateNameColorWithDelay()
    {
		yield return new WaitForSecondsRealtime(Random.Range(4, 10));
		UpdateMyNameColor(); //Regular update change
	}

	/// <summary>
	/// Does nothing until the owner has set c; an unknown category shows a toast and uses default.
	/// </summary>
	void UpdateMyNameColor()
    {
		Player otherPlayer = photonView.Owner;
		if (otherPlayer.CustomProperties.ContainsKey("c") == true && photonView.IsMine != true)
		{
			string foundCategory = (string)otherPlayer.CustomProperties["c"];

			if (AppManager.instance.playerColorCodes.ContainsKey(foundCategory) == false)
			{
				ToastManager.instance.showToast("MISSING CATEGORY - " + foundCategory);
				foundCategory = "default";
			}

			sR.color = AppManager.instance.playerColorCodes[foundCategory];
		}
	}

	/// <summary>
	/// Skipped only when the scene references say positional audio is off; with no
	/// EnvSceneReferences, the helper is still created. The falloff projector sits 1 m up and is
	/// handed to the helper only if the prefab has one.
	/// </summary>
	void MakeLocalPosAudioHelper()
    {

		if (EnvSceneReferences.instance && EnvSceneReferences.instance.positionalAudio == false)
			return;

        GameObject localPosAudioHelperObj = new GameObject("LocalPosAudioHelper");
		LocalPosAudioHelper lPAH = localPosAudioHelperObj.AddComponent<LocalPosAudioHelper>();

		localPosAudioHelperObj.transform.SetParent(transform, false);

		GameObject falloffObj = Instantiate(AppManager.instance.falloffIndicatorPrefab);
		falloffObj.transform.SetParent(transform, false);
		falloffObj.transform.localPosition = new Vector3(0, 1f, 0);
		Projector thisFalloffProj = falloffObj.GetComponent<Projector>();
		if (thisFalloffProj != null)
        {
			lPAH.myProjector = thisFalloffProj;
        }
    }

}
