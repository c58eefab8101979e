// Stand-in for the Third Person Camera asset (ThirdPersonCamera), with the project's addition
// CameraController.instance: the components keep the target, distance, offsets and modes; nothing moves.
using UnityEngine;

namespace ThirdPersonCamera
{
    public enum CameraMode { Always, Input }

    public class CameraController : MonoBehaviour
    {
        public static CameraController instance;
        public Transform target;
        public float desiredDistance = 5;
        public Vector3 offsetVector = new Vector3(0, 1, 0);
        public Vector3 cameraOffsetVector;
        public float zoomOutStepValue = 1;

        void Awake() => instance = this;
    }

    public class FreeForm : MonoBehaviour
    {
        public CameraMode cameraMode = CameraMode.Input;
    }

    public class Follow : MonoBehaviour
    {
        public bool lookBackwards;
    }

    public class DisableFollow : MonoBehaviour
    {
        public bool activateMouseCheck = true;

        /// <summary>Turns the camera's Follow component back on.</summary>
        public void ActivateFollow()
        {
            var follow = GetComponent<Follow>();
            if (follow != null) follow.enabled = true;
        }
    }
}
