/*
 * Manages the local user's presence in a large audience scene. Start loads the saved avatar from
 * Resources as a local-only seated proxy: its init script and PhotonView are stripped, and the
 * camera, audio listener and emoji target are placed on it. GoToStage hides the proxy and, if the
 * stage is below its limit, Photon-instantiates a networked avatar at one of two cached spawn
 * poses, then switches voice to broadcaster. TakeASeat shows the proxy again, destroys the
 * networked avatar and switches voice to audience. While the proxy is shown, the C key toggles
 * between seated and first-person camera settings.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Photon.Pun;
using ThirdPersonCamera;
using CodeStage.AntiCheat.Storage;

public class LargeAudiHelper : MonoBehaviour
{
    public static LargeAudiHelper instance;

    public Transform exactSpawnPosition;

    private int chosenAvatarIndex;
    /// <summary>
    /// Read from ObscuredPrefs and appended to resourcePathPrefix to load the same avatar prefab
    /// both locally and through Photon.
    /// </summary>
    private string chosenAvatarName;
    [HideInInspector]
    public GameObject proxyPlayerObj, netwokedLocalPlayerObj;

    string resourcePathPrefix = "GARRANEXAvatars/";
    ThirdPersonCamera.FreeForm thisFreeForm;
    ThirdPersonCamera.DisableFollow thisDisableFollow;
    ThirdPersonCamera.Follow thisFollowScript;
    bool isFirstPersonCam;

    [HideInInspector]
    public bool creatingProxyPlayer = true;
    public bool isShowingProxy = true;

    float firstPersonCamDistance = -0.2f;

    EmojiManager emojiManagerRef;

    [Header("Stage spawn refs")]
    public Transform mySpawnObj;
    public Transform mySpawnObj2;

    Vector3 pos1, pos2;
    Quaternion rot1, rot2;

    public GameObject takeASeatTrigger, goToStageTrigger;

    Animator proxyAnimator;

    public GameObject emojiCanvasRef;

    float randomDist = 0.1f;

    /// <summary>
    /// Default of 10, replaced in Start by the remote-config key largeStageLimit, which itself
    /// falls back to 15.
    /// </summary>
    int stageLimit = 10;

    private void Awake() {
        instance = this;
    }

    private void OnDestroy() {
        instance = null;
        exactSpawnPosition = null;
        proxyPlayerObj = null;
        netwokedLocalPlayerObj = null;
    }

    void Start()
    {
        chosenAvatarIndex = ObscuredPrefs.GetInt("avatarIndex", 0);
        chosenAvatarName = ObscuredPrefs.GetString("avatarName", "");

        Vector3 pos = exactSpawnPosition.position;
        Quaternion rot = exactSpawnPosition.rotation;

        string sceneName = SceneManager.GetActiveScene().name;

        // The camera is moved to the spawn pose before the proxy exists, so it starts at the seat.
        if (EnvSceneReferences.instance.playerCam != null) {
            EnvSceneReferences.instance.playerCam.transform.position = pos;
            EnvSceneReferences.instance.playerCam.transform.rotation = rot;
        }

        proxyPlayerObj = Instantiate(Resources.Load(resourcePathPrefix + chosenAvatarName, typeof(GameObject)), pos, rot) as GameObject;

        // DestroyImmediate removes these components within this frame, before the Animator lookup
        // and ShowProxy, so the proxy never acts as a networked player.
        DestroyImmediate(proxyPlayerObj.GetComponent<PlayerInitScript>());
        DestroyImmediate(proxyPlayerObj.GetComponent<PhotonView>());

        proxyAnimator = proxyPlayerObj.GetComponent<Animator>();
        proxyAnimator.SetInteger("State", 13);

        proxyPlayerObj.AddComponent<AudioListener>();

        // EmojiManager must be on this GameObject, because ShowProxy just below dereferences it,
        // along with proxyAnimator.
        emojiManagerRef = GetComponent<EmojiManager>();

        // Start with proxy

        ShowProxy();

        // grab pos and rot of spawn objs

        pos1 = mySpawnObj.position;
        // Both stage spawn poses are cached once here, so moving the spawn objects later does not
        // change where GoToStage places the player.
        rot1 = mySpawnObj.rotation;
        pos2 = mySpawnObj2.position;
        rot2 = mySpawnObj2.rotation;

        creatingProxyPlayer = false;

        stageLimit = Unity.RemoteConfig.ConfigManager.appConfig.GetInt("largeStageLimit", 15);
    }

    void Update() {
        // The toggle only works while the proxy is shown; on stage, C does nothing.
        if (Input.GetKeyDown(KeyCode.C) && isShowingProxy) {
            if (!isFirstPersonCam) {
                SwitchToFirstPerson();
            } else {
                SwitchToSeatedCamera();
            }
        }
    }

    public void ShowProxy() {
        proxyPlayerObj.SetActive(true);
        proxyAnimator.SetInteger("State", 13);

        // The follow target is only set when a CameraController exists; the rest of ShowProxy runs
        // either way.
        if (CameraController.instance) {
            CameraController.instance.target = proxyPlayerObj.transform;
        }

        SwitchToSeatedCamera();

        emojiManagerRef.playerTransformRef = proxyPlayerObj.transform;

        isShowingProxy = true;
        takeASeatTrigger.SetActive(false);
        // Seated state offers the go-to-stage trigger and hides take-a-seat; CamDesDistWithDelay
        // turns take-a-seat back on after going to the stage.
        goToStageTrigger.SetActive(true);

        // set player interest mode to dynamic
        PhotonNetwork.SetInterestGroups(new byte[] {},
            new byte[] {GARRANEXPlayerSyncScript.defaultInterestGroup});
    }

    public void HideProxy() {
        proxyPlayerObj.SetActive(false);
        isShowingProxy = false;
    }

    /// <summary>
    /// Lazily caches the FreeForm, DisableFollow and Follow components from the controller's
    /// GameObject; all three must exist. With no controller nothing changes, including
    /// isFirstPersonCam.
    /// </summary>
    void SwitchToSeatedCamera() {
        if (ThirdPersonCamera.CameraController.instance != null) {
            if (thisFreeForm == null) {
                thisFreeForm = ThirdPersonCamera.CameraController.instance.gameObject.GetComponent<ThirdPersonCamera.FreeForm>();
            }
            if (thisDisableFollow == null) {
                thisDisableFollow = ThirdPersonCamera.CameraController.instance.gameObject.GetComponent<ThirdPersonCamera.DisableFollow>();
            }
            if (thisFollowScript == null) {
                thisFollowScript = ThirdPersonCamera.CameraController.instance.gameObject.GetComponent<ThirdPersonCamera.Follow>();
            }
            thisFollowScript.lookBackwards = false;
            thisDisableFollow.activateMouseCheck = false;
            thisFreeForm.enabled = true;
            thisFreeForm.cameraMode = ThirdPersonCamera.CameraMode.Input;
            ThirdPersonCamera.CameraController.instance.desiredDistance = 1.2f;
            ThirdPersonCamera.CameraController.instance.offsetVector = new Vector3(0, 1.6f, 0);
            ThirdPersonCamera.CameraController.instance.cameraOffsetVector = new Vector3(0, 0f, 0.3f);
            ThirdPersonCamera.CameraController.instance.zoomOutStepValue = 0;

            isFirstPersonCam = false;
        }
    }

    /// <summary>
    /// Unlike the seated mode, this leaves Follow.lookBackwards untouched and sets FreeForm to
    /// Always instead of Input.
    /// </summary>
    void SwitchToFirstPerson() {
        if (ThirdPersonCamera.CameraController.instance != null) {
            if (thisFreeForm == null) {
                thisFreeForm = ThirdPersonCamera.CameraController.instance.gameObject.GetComponent<ThirdPersonCamera.FreeForm>();
            }
            if (thisDisableFollow == null) {
                thisDisableFollow = ThirdPersonCamera.CameraController.instance.gameObject.GetComponent<ThirdPersonCamera.DisableFollow>();
            }

            thisDisableFollow.activateMouseCheck = false;
            thisFreeForm.enabled = true;
            thisFreeForm.cameraMode = ThirdPersonCamera.CameraMode.Always;
            ThirdPersonCamera.CameraController.instance.desiredDistance = firstPersonCamDistance;
            ThirdPersonCamera.CameraController.instance.offsetVector = new Vector3(0, 1.7f, 0);
            ThirdPersonCamera.CameraController.instance.cameraOffsetVector = new Vector3(0, 0f, 0.3f);
            ThirdPersonCamera.CameraController.instance.zoomOutStepValue = 0;

            isFirstPersonCam = true;
        }
    }

    /// <summary>
    /// ShowProxy runs first, so camera and emoji targets move back to the proxy before the
    /// networked avatar is removed.
    /// </summary>
    public void TakeASeat() {
        ShowProxy();

        // DESTROY LOCAL NETWORKED PLAYER

        if (netwokedLocalPlayerObj != null) {
            PhotonNetwork.Destroy(netwokedLocalPlayerObj);
            netwokedLocalPlayerObj = null;
        }

        ToolTipHelper.instance.HideWithDelay();

        if (BroadcastVoiceHelper.instance) {
            BroadcastVoiceHelper.instance.ChangeToAudience();
        }

        emojiCanvasRef.SetActive(true);
    }

    public void GoToStage() {
        // The count is compared with >=, so with a limit of 15 and 15 players already on stage,
        // the user gets a toast and stays seated.
        if (NetworkedPlayerCounter.instance.count >= stageLimit) {
            ToastManager.instance.showToast("Too many people already on stage.");
            return;
        }

        HideProxy();

        // Picks one of the two spawn poses with equal chance.
        if (Random.Range(0.0f, 1.0f) < 0.5f) {
            PhotonInstantiateAt(pos1, rot1);
        } else {
            PhotonInstantiateAt(pos2, rot2);
        }

        // If a networked avatar already existed, PhotonInstantiateAt returned early and this keeps
        // pointing at that existing object.
        emojiManagerRef.playerTransformRef = netwokedLocalPlayerObj.transform;

        goToStageTrigger.SetActive(false);
        ToolTipHelper.instance.HideWithDelay();

        if (BroadcastVoiceHelper.instance) {
            BroadcastVoiceHelper.instance.ChangeToBroadcaster();
        }

        emojiCanvasRef.SetActive(false);
    }

    public void PhotonInstantiateAt(Vector3 pos, Quaternion rot)
    {
        // Guard that stops a second networked avatar from being created for this client.
        if (netwokedLocalPlayerObj != null)
        {
            return;
        }

        creatingProxyPlayer = false;

        // Random offset of up to ±randomDist (0.1) on x and z so that players sent to the same
        // spawn do not overlap exactly.
        pos += new Vector3(Random.Range(-randomDist,randomDist),0,Random.Range(-randomDist, randomDist));
        netwokedLocalPlayerObj = PhotonNetwork.Instantiate(resourcePathPrefix + chosenAvatarName, pos, rot);

        StartCoroutine(CamDesDistWithDelay());
    }

    /// <summary>
    /// After 0.5 s real time, sets the camera distance to 2 and re-enables take-a-seat, so the seat
    /// trigger is unavailable for that first half-second on stage.
    /// </summary>
    IEnumerator CamDesDistWithDelay() {
        yield return new WaitForSecondsRealtime(0.5f);
        ThirdPersonCamera.CameraController.instance.desiredDistance = 2f;
        takeASeatTrigger.SetActive(true);
    }
}
