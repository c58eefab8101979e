/*
 * Drives the player avatar's Animator and transform from keyboard input, seat selection and
 * teleport requests, and switches the camera rig between orbit, first-person and seated setups.
 * Update stops early when no Animator exists, damps movement to zero while AppManager.isTyping is
 * set, and runs any pending lerp; otherwise it calls ProcessInputs when processInputs is true.
 * Actions are written to the integer State parameter, with 0 as idle and 13 as the Sit pose. Moves
 * are done by coroutines that switch applyRootMotion off, set the transform across frame waits,
 * then switch it back on. ClickNavHelper forwards its MoveTo calls to the static instance.
 */
using System.Collections;
using UnityEngine;
using ThirdPersonCamera;

public class PlayerAnimationManager : MonoBehaviour {
    /// <summary>
    /// Damping times passed to Animator.SetFloat. Larger values make Speed and Direction approach
    /// their targets more slowly.
    /// </summary>
    [SerializeField]
    float directionDampTime = 0.25f;
    [SerializeField]
    float speedDampTime = 0.25f;

    /// <summary>
    /// When false, Update never calls ProcessInputs, so movement keys, camera toggles and dances
    /// stop. The typing damping and lerping still run.
    /// </summary>
    public bool processInputs = true;
    /// <summary>
    /// Start fetches this from the same GameObject, replacing any value set in the Inspector.
    /// </summary>
    public Animator animator;

    /// <summary>
    /// Assigned in Awake and nulled in OnDestroy. If several exist, the last one to run Awake is
    /// the one stored.
    /// </summary>
    public static PlayerAnimationManager instance;

    //Sitting
    public AudiChairScript currentAudiChair;
    /// <summary>
    /// The seat that SitGeneric uses. SetCurrentGenericSeat keeps exactly one of these highlighted
    /// at a time.
    /// </summary>
    public GenericSeatHelper currentGenericSeat;
    public float sitDistance;
    public float sitHeight = 1f;
    /// <summary>
    /// True for both the orbit and seated setups; false only after SwitchToFirstPerson. The C key
    /// reads it to choose the next camera.
    /// </summary>
    public bool isThirdPerson = true;
    /// <summary>
    /// Used as CameraController.desiredDistance by SwitchToFirstPerson. The orbit setup uses 3 and
    /// the seated setup uses 1.2.
    /// </summary>
    public float firstPersonCamDistance = -0.2f;
    /// <summary>
    /// Set by SwitchToSeatedCamera and cleared only by SwitchToThirdPerson. While true,
    /// ProcessInputs blocks the action keys, and a forward push or the 0 key restores the orbit
    /// camera.
    /// </summary>
    bool isSeatedCam;

    //Cam switching
    FreeForm thisFreeForm;
    /// <summary>
    /// Camera-rig components fetched lazily from CameraController.instance by the Switch methods
    /// and cached for later switches.
    /// </summary>
    DisableFollow thisDisableFollow;
    Follow thisFollowScript;
    /// <summary>
    /// All child renderers, gathered once in Start. Holding H disables them and releasing H
    /// re-enables them.
    /// </summary>
    Renderer[] myRenderers;

    //Teleporation
    bool stopDancingTipShown = false;
    bool teleportPromptShown = false;
    /// <summary>
    /// While true, Update runs the lerp step every frame instead of reading input. LerpToCoroutine
    /// sets it and Update clears it on arrival.
    /// </summary>
    bool isLerpingTo = false;
    Vector3 targetLerpPos;
    Vector3 refLerpPos;
    Quaternion targetRot;
    float lerpT = 0;
    float refMouseX = 0;
    bool respondToMouseDrag = false;

    void Awake() {
        instance = this;
    }

    #region myMethods

    /// <summary>
    /// Releases the static reference together with the cached Animator, chair and camera
    /// components.
    /// </summary>
    void OnDestroy() {
        instance = null;
        animator = null;
        currentAudiChair = null;
        thisFollowScript = null;
        thisDisableFollow = null;
        thisFreeForm = null;
        myRenderers = null;
    }

    void Start() {
        myRenderers = GetComponentsInChildren<Renderer>();
        animator = GetComponent<Animator>();
        // AlwaysAnimate keeps the Animator evaluating even when no renderer is visible, for
        // example while H hides the avatar.
        if (animator) { animator.cullingMode = AnimatorCullingMode.AlwaysAnimate; }
        if (!animator) {
            Debug.LogError("Animator is missing from player!", this);
        }

        // Only FreeForm is cached here; the Switch methods fetch the other rig components on
        // demand.
        if (CameraController.instance) {
            thisFreeForm = CameraController.instance.gameObject.GetComponent<FreeForm>();
        }

        if (LargeAudiHelper.instance != null) {
            SwitchToThirdPerson();
        }

    }

    void Update() {
        // Every later step touches the Animator, so the whole frame is skipped without one.
        if (!animator) { return; }
        // methods to control the characters gestures and action animations

        if (AppManager.isTyping) {

            // Speed and Direction are damped toward 0 rather than set directly, so the walk blends
            // out while chat has focus. Nothing else runs that frame.
            animator.SetFloat("Speed", 0, speedDampTime, Time.deltaTime);
            animator.SetFloat("Direction", 0, directionDampTime, Time.deltaTime);
            return;
        }

        if (isLerpingTo) {
            // Each frame covers 5% of the remaining gap, so the motion depends on frame rate. For
            // example, 10 m away gives a 0.5 m step, then a 0.475 m step. Rotation turns at most
            // 10 degrees per frame.
            transform.position = Vector3.Lerp(transform.position, targetLerpPos, 0.05f);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRot, 10f);

            // Within 0.01 m the lerp ends. Root motion is switched back on at the end of the frame
            // through one tracked coroutine, and any earlier one is stopped first so only one is
            // ever pending.
            if (Vector3.Distance(transform.position, targetLerpPos) < 0.01f) {
                isLerpingTo = false;
                if (currentRootMotionCoroutine != null) {
                    StopCoroutine(currentRootMotionCoroutine);
                }
                currentRootMotionCoroutine = StartCoroutine(SetRootMotionDelay(true));
                
            }
            return;
        }

        if (processInputs) {
            ProcessInputs();
        }
    }

    /// <summary>
    /// Only disables this object's AudioListener, and logs an error when none is attached.
    /// </summary>
    public void BackClicked() {
        AudioListener audioListener = GetComponent<AudioListener>();
        if (audioListener != null)
            audioListener.enabled = false;
        else
            GARRANEXDebug.LogError("No audio listener found");
    }

    #endregion

    #region Sitting

    /// <summary>
    /// Unhighlights the previous seat before lighting the new one. thisGenericSeat must be non-null
    /// because Highlight is called on it.
    /// </summary>
    public void SetCurrentGenericSeat(GenericSeatHelper thisGenericSeat) {
        if (currentGenericSeat != null) {
            currentGenericSeat.Highlight(false);
        }
        currentGenericSeat = thisGenericSeat;
        currentGenericSeat.Highlight(true);

    }

    /// <summary>
    /// Clears the selection only when the departing seat is the current one. Leaving a seat that
    /// was already replaced therefore keeps the newer selection highlighted.
    /// </summary>
    public void RemoveCurrentGenericSeat(GenericSeatHelper thisGenericSeat) {
        if (currentGenericSeat == thisGenericSeat) {
            currentGenericSeat.Highlight(false);
            currentGenericSeat = null;
        }
    }

    /// <summary>
    /// Same swap as SetCurrentGenericSeat, applied to the AudiChairScript chair used by Sit.
    /// </summary>
    public void SetCurrentAudiChair(AudiChairScript thisChairScript) {
        if (currentAudiChair != null) {
            currentAudiChair.Highlight(false);
        }
        currentAudiChair = thisChairScript;
        currentAudiChair.Highlight(true);

    }

    /// <summary>
    /// Same guard as RemoveCurrentGenericSeat.
    /// </summary>
    public void RemoveCurrentAudiChair(AudiChairScript thisChairScript) {
        if (currentAudiChair == thisChairScript) {
            currentAudiChair.Highlight(false);
            currentAudiChair = null;
        }
    }

    /// <summary>
    /// Needs both a selected chair and an AudiUsherScript instance, which turns the chair position
    /// into the sit position. StopAllCoroutines first cancels pending teleports, timed dances,
    /// root-motion restores and earlier sits.
    /// </summary>
    public void Sit() {
        if (currentAudiChair == null) { return; }
        if (AudiUsherScript.instance == null) { return; }
        StopAllCoroutines();
        StartCoroutine(SitWithDelay(AudiUsherScript.instance.GetSitPosition(currentAudiChair.transform.position)));
    }

    public void SitGeneric() {
        if (currentGenericSeat == null) { return; }
        StopAllCoroutines();
        // Uses the seat's spawnTrans pose and its own targetAnimState rather than the fixed 13
        // used by Sit.
        StartCoroutine(SitGenericWithDelay(currentGenericSeat.spawnTrans.position, currentGenericSeat.spawnTrans.rotation, currentGenericSeat.targetAnimState));
    }

    /// <summary>
    /// Leaving state 13 writes -13 instead of 0; every other state goes straight to 0.
    /// </summary>
    private void ReturnToIdleState() {
        if (animator.GetInteger("State") == 13) {
            animator.SetInteger("State", -13);
        }
        else {
            animator.SetInteger("State", 0);
        }
    }

    /// <summary>
    /// Steps are spaced by 0.1 s of unscaled time. The sequence returns to idle with root motion
    /// off, places the avatar, restores root motion, then sets the seat state; the seated camera
    /// and hint follow 1 s later. Moving the transform while root motion is off keeps the Animator
    /// from applying its own motion over the new pose.
    /// </summary>
    IEnumerator SitGenericWithDelay(Vector3 thisPosition, Quaternion thisRot, int thisAnimState) {
        ReturnToIdleState();
        animator.applyRootMotion = false;

        yield return new WaitForSecondsRealtime(0.1f);
        transform.position = thisPosition;
        transform.rotation = thisRot;

        yield return new WaitForSecondsRealtime(0.1f);
        animator.applyRootMotion = true;

        yield return new WaitForSecondsRealtime(0.1f);
        animator.SetInteger("State", thisAnimState);

        yield return new WaitForSecondsRealtime(1f);
        SwitchToSeatedCamera();
        ToastManager.instance.ShowToast("Click + drag to look around. Hit Zero to stand.");
    }

    /// <summary>
    /// Same sequence as SitGenericWithDelay, except that the idle reset is inlined, the state is
    /// fixed at 13, and the facing is computed from lookToTarget.
    /// </summary>
    IEnumerator SitWithDelay(Vector3 thisPosition) {
        if (animator.GetInteger("State") == 13) {
            animator.SetInteger("State", -13);
        }
        else {
            animator.SetInteger("State", 0);
        }
        animator.applyRootMotion = false;

        yield return new WaitForSecondsRealtime(0.1f);
        transform.position = thisPosition;
        //Set Rotation
        Vector3 glbRot = transform.rotation.eulerAngles;
        transform.LookAt(AudiUsherScript.instance.lookToTarget);
        // LookAt may tilt the avatar. Keeping the old x and z Euler angles and taking only the new
        // y turns it toward the target around the vertical axis alone.
        transform.rotation = Quaternion.Euler(new Vector3(glbRot.x, transform.rotation.eulerAngles.y, glbRot.z));

        yield return new WaitForSecondsRealtime(0.1f);
        animator.applyRootMotion = true;

        yield return new WaitForSecondsRealtime(0.1f);
        animator.SetInteger("State", 13);

        yield return new WaitForSecondsRealtime(1f);
        SwitchToSeatedCamera();
        ToastManager.instance.ShowToast("Click + drag to look around. Hit Zero to stand.");
    }

    /// <summary>
    /// Writes 0 directly, without the -13 step or the camera reset that ProcessInputs performs when
    /// leaving state 13.
    /// </summary>
    public void Stand() {
        animator.SetInteger("State", 0);
    }

    #endregion
    
    /// <summary>
    /// Each call moves the values only one damped step, so callers must repeat it every frame for
    /// the values to converge.
    /// </summary>
    public void SetSpeedDir(float speed, float dir) {
        animator.SetFloat("Speed", speed, speedDampTime, Time.deltaTime);
        animator.SetFloat("Direction", dir, directionDampTime, Time.deltaTime);
    }

    public void SetRootMotion(bool state) {
        animator.applyRootMotion = state;
    }

    /// <summary>
    /// Holds the pending SetRootMotionDelay so Update can stop it before starting another. The
    /// coroutine clears this field itself when it finishes.
    /// </summary>
    Coroutine currentRootMotionCoroutine;
    IEnumerator SetRootMotionDelay(bool state) {
        // WaitForEndOfFrame delays the change until after the current frame has rendered.
        yield return new WaitForEndOfFrame();
        animator.applyRootMotion = state;
        currentRootMotionCoroutine = null;
    }

    public void SetIdle() {
        animator.SetInteger("State", 0); //Idle
    }

    /// <summary>
    /// Does nothing without a CameraController instance. Sets a close, input-driven view: distance
    /// 1.2, follow offset 1.6 up, camera offset 0.3 on z, zoom step 0. isThirdPerson stays true, so
    /// the next C press goes to first person.
    /// </summary>
    void SwitchToSeatedCamera() {
        if (CameraController.instance != null) {
            if (thisFreeForm == null) { thisFreeForm = CameraController.instance.gameObject.GetComponent<FreeForm>(); }
            if (thisDisableFollow == null) { thisDisableFollow = CameraController.instance.gameObject.GetComponent<DisableFollow>(); }
            if (thisFollowScript == null) { thisFollowScript = CameraController.instance.gameObject.GetComponent<Follow>(); }

            thisFollowScript.lookBackwards = false;
            thisDisableFollow.activateMouseCheck = false;
            thisFreeForm.enabled = true;
            thisFreeForm.cameraMode = CameraMode.Input;
            CameraController.instance.desiredDistance = 1.2f;
            CameraController.instance.offsetVector = new Vector3(0, 1.6f, 0);
            CameraController.instance.cameraOffsetVector = new Vector3(0f, 0f, 0.3f);

            CameraController.instance.zoomOutStepValue = 0;

            isThirdPerson = true;
            isSeatedCam = true;

        }
    }

    /// <summary>
    /// Unlike the other two setups, this one uses CameraMode.Always and the configurable
    /// firstPersonCamDistance. It leaves isSeatedCam unchanged, which lets the C key return to the
    /// seated view afterwards.
    /// </summary>
    void SwitchToFirstPerson() {
        if (CameraController.instance != null) {
            if (thisFreeForm == null) { thisFreeForm = CameraController.instance.gameObject.GetComponent<FreeForm>(); }
            if (thisDisableFollow == null) { thisDisableFollow = CameraController.instance.gameObject.GetComponent<DisableFollow>(); }
            
            thisDisableFollow.activateMouseCheck = false;
            thisFreeForm.enabled = true;
            thisFreeForm.cameraMode = CameraMode.Always;
            CameraController.instance.desiredDistance = firstPersonCamDistance;
            CameraController.instance.offsetVector = new Vector3(0, 1.7f, 0f);
            CameraController.instance.cameraOffsetVector = new Vector3(0f, 0f, 0.3f);
            CameraController.instance.zoomOutStepValue = 0f;

            isThirdPerson = false;
        }
    }

    /// <summary>
    /// Restores the default orbit setup: distance 3, zoom step 0.1, and the mouse check on with
    /// follow reactivated. It resets both flags, so a later C press goes to first person and
    /// ProcessInputs no longer treats the camera as seated.
    /// </summary>
    public void SwitchToThirdPerson() {
        if (CameraController.instance != null) {
            if (thisFreeForm == null) { thisFreeForm = CameraController.instance.gameObject.GetComponent<FreeForm>(); }
            if (thisDisableFollow == null) { thisDisableFollow = CameraController.instance.gameObject.GetComponent<DisableFollow>(); }
            thisDisableFollow.activateMouseCheck = true;
            thisDisableFollow.ActivateFollow();
            thisFreeForm.enabled = true;
            thisFreeForm.cameraMode = CameraMode.Input;
            CameraController.instance.desiredDistance = 3;
            CameraController.instance.offsetVector = new Vector3(0, 1.7f, 0f);
            CameraController.instance.cameraOffsetVector = new Vector3(0f, 0f, 0f);

            CameraController.instance.zoomOutStepValue = 0.1f;

            isThirdPerson = true;
            isSeatedCam = false;
        }
    }

    #region Click to Navigate
    /// <summary>
    /// Helper method to teleport to either of two given locations. Returns the closest one
    /// </summary>
    /// <param name="pos1"></param>
    /// <param name="pos2"></param>
    public void TeleportTo(Vector3 pos1, Vector3 pos2) {
        // Squared distances are enough to pick the nearer point and skip the square roots. On a
        // tie, pos2 is chosen.
        float distanceTo1 = (pos1 - transform.position).sqrMagnitude;
        float distanceTo2 = (pos2 - transform.position).sqrMagnitude;

        if (distanceTo1 < distanceTo2)
            TeleportTo(pos1);
        else
            TeleportTo(pos2);
    }

    public void TeleportTo(Vector3 pos1, Vector3 pos2, Quaternion rot1, Quaternion rot2) {
        float distanceTo1 = (pos1 - transform.position).sqrMagnitude;
        float distanceTo2 = (pos2 - transform.position).sqrMagnitude;

        // Same choice as above, carrying the matching rotation along with the chosen position.
        if (distanceTo1 < distanceTo2)
            TeleportTo(pos1, rot1);
        else
            TeleportTo(pos2, rot2);
    }

    /// <summary>
    /// Transports the player character to the specified position.
    /// </summary>
    public void TeleportTo(Vector3 position) {
        // Under C# overload rules, a call with only a position binds here rather than to the
        // overload with the optional flag, so the avatar is never turned.
        StartCoroutine(TeleportCoroutine(position));
    }

    public void TeleportTo(Vector3 position, bool alsoRotate = false) {
        // Reached only when the flag is passed explicitly, since single-argument calls resolve to
        // the overload above.
        StartCoroutine(TeleportCoroutine(position, alsoRotate));
    }

    public void TeleportTo(Vector3 position, Quaternion rotation) {
        StartCoroutine(TeleportCoroutine(position, rotation));
    }

    public void LerpTo(Vector3 position) {
        // Starts a smooth move that Update carries out frame by frame. Input stays suspended until
        // the avatar is within 0.01 m of the target.
        StartCoroutine(LerpToCoroutine(position));
    }

    IEnumerator LerpToCoroutine(Vector3 position) {
        animator.SetInteger("State", 0);
        animator.applyRootMotion = false;
        yield return new WaitForEndOfFrame();
        // The look target takes the avatar's own height, so the facing is horizontal only. For
        // example, target (3,5,4) seen from (0,0,0) faces along (3,0,4).
        targetRot = Quaternion.LookRotation(new Vector3(position.x, transform.position.y, position.z) - transform.position);
        refLerpPos = transform.position;
        targetLerpPos = position;

        isLerpingTo = true;
    }

    /// <summary>
    /// Leaving state 13 always restores the orbit camera; from any other state, only a seated
    /// camera is reset. Root motion is off across the frame where the transform moves and is
    /// restored one frame later.
    /// </summary>
    IEnumerator TeleportCoroutine(Vector3 position, bool alsoRotate = false) {
        if (animator.GetInteger("State") == 13) {
            animator.SetInteger("State", -13);
            SwitchToThirdPerson();
        }
        else {
            if (isSeatedCam) { SwitchToThirdPerson(); }
            animator.SetInteger("State", 0);
        }
        animator.applyRootMotion = false;
        yield return new WaitForEndOfFrame();
        if (alsoRotate) {
            // LookAt runs before the move, so the avatar faces the destination from where it
            // stood.
            transform.LookAt(position);
        }
        transform.position = position;
        yield return new WaitForEndOfFrame();
        animator.applyRootMotion = true;

    }

    /// <summary>
    /// Same sequence as the position-only coroutine, but it applies the given rotation before the
    /// position.
    /// </summary>
    IEnumerator TeleportCoroutine(Vector3 position, Quaternion rotation) {
        {
            if (animator.GetInteger("State") == 13) {
                animator.SetInteger("State", -13);
                SwitchToThirdPerson();
            }
            else {
                if (isSeatedCam) { SwitchToThirdPerson(); }
                animator.SetInteger("State", 0);
            }
            animator.applyRootMotion = false;
            yield return new WaitForEndOfFrame();
            transform.rotation = rotation;
            transform.position = position;
            yield return new WaitForEndOfFrame();
            animator.applyRootMotion = true;
        }
    }

    #endregion

    #region myMethods
    public void ProcessInputs() {

        // Both axes range from -1 to 1. v is scaled below, so Speed can reach 2 when Shift is
        // held.
        float h = Input.GetAxis("Horizontal");
        float v = Input.GetAxis("Vertical");

        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
            // Shift doubles v, so full forward 1 becomes 2. Above 1.9 in first person, the camera
            // switches back to the orbit view.
            v *= 2;
            if (v > 1.9f && !isThirdPerson) {
                SwitchToThirdPerson();
            }
        }

        // A forward push above 0.5 breaks out of any non-idle state and restores the orbit camera
        // when seated. Backward input does not.
        if (v > 0.5f && animator.GetInteger("State") != 0) {
            if (animator.GetInteger("State") == 13 || isSeatedCam) {
                SwitchToThirdPerson();
            }
            animator.SetInteger("State", 0);
        }

        //Move
        animator.SetFloat("Speed", v, speedDampTime, Time.deltaTime);
        // Direction takes the raw horizontal axis; Shift does not scale it.
        animator.SetFloat("Direction", h, directionDampTime, Time.deltaTime);

        //Switch to FP camera
        if (Input.GetKeyDown(KeyCode.C)) {
            // From the seated view, the first press goes to first person because isThirdPerson
            // stays true there. Returning here skips the rest of this frame's keys.
            if (isThirdPerson) {
                SwitchToFirstPerson();
            }
            else if (isSeatedCam) {
                SwitchToSeatedCamera();
            }
            else {
                SwitchToThirdPerson();
            }
            return;
        }
        if (Input.GetKeyDown(KeyCode.H)) {
            for (int i = 0; i < myRenderers.Length; i++) {
                myRenderers[i].enabled = false;

            }
        }
        if (Input.GetKeyUp(KeyCode.H)) {
            for (int i = 0; i < myRenderers.Length; i++) {
                myRenderers[i].enabled = true;
            }
        }

        //STANDUP
        if (Input.GetKeyDown(KeyCode.Alpha0) || Input.GetKeyUp(KeyCode.Keypad0)) {
            // Stands up and cancels every coroutine, including a sit sequence still in progress.
            if (animator.GetInteger("State") == 13 || isSeatedCam) {
                SwitchToThirdPerson();
            }
            animator.SetInteger("State", 0);
            StopAllCoroutines();
        }

        //Can't dance while sitting down
        if (animator.GetInteger("State") == 13 || isSeatedCam) { return; }

        //ACTIONS
        if (Input.GetKeyDown(KeyCode.Alpha2) || Input.GetKeyDown(KeyCode.Keypad2)) {
            // Actions start only when v is exactly zero. Key 2 plays state 2 for 1.1 s of real
            // time, and any pending coroutine is stopped first.
            if (Mathf.Abs(v) < Mathf.Epsilon) {
                animator.SetInteger("State", 2); //Wacky Dance
                StopAllCoroutines();
                StartCoroutine(ReturnToIdleAfter(1.1f));
            }
        }
        else if (Input.GetKeyDown(KeyCode.Alpha3) || Input.GetKeyUp(KeyCode.Keypad3)) {
            //Toggle off first if this animation was already playing
            if (animator.GetInteger("State") == 3) {
                // Pressing the same number again toggles the dance off.
                animator.SetInteger("State", 0); //Idle
                return;
            }
            if (Mathf.Abs(v) < Mathf.Epsilon) {
                animator.SetInteger("State", 0);
                // The state goes to 0 now and the dance state is applied 0.5 s later. Unlike keys
                // 1 and 2, earlier coroutines are not stopped.
                StartCoroutine(SetStateWithDelay(3)); //Relaxed Dance
                ShowStopDanceTip();
            }
        }
        else if (Input.GetKeyDown(KeyCode.Alpha4) || Input.GetKeyUp(KeyCode.Keypad4)) {
            // Keys 4 to 9 repeat the pattern of key 3 with their own state numbers.
            if (animator.GetInteger("State") == 4) {
                animator.SetInteger("State", 0); //Idle
                return;
            }
            if (Mathf.Abs(v) < Mathf.Epsilon) {
                animator.SetInteger("State", 0);
                StartCoroutine(SetStateWithDelay(4)); //Soft Booty Shake dance
                ShowStopDanceTip();
            }
        }
        else if (Input.GetKeyDown(KeyCode.Alpha5) || Input.GetKeyUp(KeyCode.Keypad5)) {
            if (animator.GetInteger("State") == 5) {
                animator.SetInteger("State", 0); //Idle
                return;
            }
            if (Mathf.Abs(v) < Mathf.Epsilon) {
                animator.SetInteger("State", 0);
                StartCoroutine(SetStateWithDelay(5)); //Booty Dance
                ShowStopDanceTip();
            }
        }
        else if (Input.GetKeyDown(KeyCode.Alpha6) || Input.GetKeyUp(KeyCode.Keypad6)) {
            if (animator.GetInteger("State") == 6) {
                animator.SetInteger("State", 0); //Idle
                return;
            }
            if (Mathf.Abs(v) < Mathf.Epsilon) {
                animator.SetInteger("State", 0);
                StartCoroutine(SetStateWithDelay(6)); //Break Dance
                ShowStopDanceTip();
            }
        }
        else if (Input.GetKeyDown(KeyCode.Alpha7) || Input.GetKeyUp(KeyCode.Keypad7)) {
            if (animator.GetInteger("State") == 7) {
                animator.SetInteger("State", 0); //Idle
                return;
            }
            if (Mathf.Abs(v) < Mathf.Epsilon) {
                animator.SetInteger("State", 0);
                StartCoroutine(SetStateWithDelay(7)); //Zombie Walk Dance
                ShowStopDanceTip();
            }
        }
        else if (Input.GetKeyDown(KeyCode.Alpha8) || Input.GetKeyUp(KeyCode.Keypad8)) {
            if (animator.GetInteger("State") == 8) {
                animator.SetInteger("State", 0); //Idle
                return;
            }
            if (Mathf.Abs(v) < Mathf.Epsilon) {
                animator.SetInteger("State", 0);
                StartCoroutine(SetStateWithDelay(8)); //Hula Dance
                ShowStopDanceTip();
            }
        }
        else if (Input.GetKeyDown(KeyCode.Alpha9) || Input.GetKeyUp(KeyCode.Keypad9)) {
            if (animator.GetInteger("State") == 9) {
                animator.SetInteger("State", 0); //Idle
                return;
            }
            if (Mathf.Abs(v) < Mathf.Epsilon) {
                animator.SetInteger("State", 0);
                StartCoroutine(SetStateWithDelay(9)); //Cha Cha dance
                ShowStopDanceTip();
            }
        }
        else if (Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyUp(KeyCode.Keypad1)) {
            // Key 1 mirrors key 2 with state 1. As the last branch of the else-if chain, it runs
            // only when no other action key was handled this frame.
            if (Mathf.Abs(v) < Mathf.Epsilon) {
                animator.SetInteger("State", 1); //WOT
                StopAllCoroutines();
                StartCoroutine(ReturnToIdleAfter(1.1f));
            }
        }
        
    }

    void ShowStopDanceTip() {
    }

    IEnumerator ReturnToIdleAfter(float timeToHold) {
        // Uses unscaled time. Any StopAllCoroutines call, from Sit, SitGeneric, the 0 key or keys
        // 1 and 2, cancels the pending return to idle.
        yield return new WaitForSecondsRealtime(timeToHold);
        animator.SetInteger("State", 0); //Idle
    }

    IEnumerator SetStateWithDelay(int state) {
        // From key press to toast takes about 1 s: 0.5 s before the state changes, then 0.5 s more
        // inside ToastAnimWithDelay.
        yield return new WaitForSecondsRealtime(0.5f);
        animator.SetInteger("State", state); //Dance
        StartCoroutine(ToastAnimWithDelay());
    }

    IEnumerator ToastAnimWithDelay() {
        yield return new WaitForSecondsRealtime(0.5f);
        // Shows the name of the first clip currently playing on layer 0.
        ToastManager.instance.showToast(animator.GetCurrentAnimatorClipInfo(0)[0].clip.name);
    }

    public void HaveADrink() {
        // Plays state 21 and returns to idle after 3 s of unscaled time. No coroutines are stopped
        // first, so an earlier ReturnToIdleAfter can end it sooner.
        animator.SetInteger("State", 21);
        StartCoroutine(ReturnToIdleAfter(3f));
    }

    #endregion

}
