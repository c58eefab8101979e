/*
 * Gives a static MoveTo entry point whose four overloads forward directly to the matching
 * PlayerAnimationManager.instance.TeleportTo. The instance field is set in Awake and cleared in
 * OnDestroy, and PlayerAnimationManager.instance must be non-null when MoveTo runs.
 */
using UnityEngine;

public class ClickNavHelper : MonoBehaviour {
    public static ClickNavHelper instance;

    void Awake() {
        instance = this;
    }

    public void MoveTo(Vector3 target1, Vector3 target2, Quaternion rot1, Quaternion rot2) {
        PlayerAnimationManager.instance.TeleportTo(target1, target2, rot1, rot2);
    }

    public void MoveTo(Vector3 target1, Vector3 target2) {
        PlayerAnimationManager.instance.TeleportTo(target1, target2);
    }

    public void MoveTo(Vector3 target, Quaternion rot) {
        PlayerAnimationManager.instance.TeleportTo(target, rot);
    }

    public void MoveTo(Vector3 target) {
        PlayerAnimationManager.instance.TeleportTo(target);
    }

    void OnDestroy() {
        instance = null;
    }
}
