/*
 * Yaws the camera about the world's vertical axis as the mouse moves sideways with the left button
 * held, except while the static isDragging flag is set or the pointer is over UI.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GARRANEXCameraControls
{
    /// <summary>
    /// Turns the camera by dragging the mouse, unless an object is being dragged.
    /// </summary>
    public class CameraRotateScript : MonoBehaviour
    {
        public static CameraRotateScript instance;
        public static bool isDragging;

        public Camera myCamera;
        public float rotateSpeed = 3f;

        void Awake()
        {
            instance = this;
            if (myCamera == null)
            {
                myCamera = GetComponent<Camera>();
            }
        }

        void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        void Update()
        {
            if (isDragging || !Input.GetMouseButton(0) || (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject()))
            {
                return;
            }
            // Mouse X times rotateSpeed gives this frame's degrees, so 2 at the default 3 turns 6
            // degrees; Space.World keeps a tilted camera from rolling.
            myCamera.transform.Rotate(Vector3.up, Input.GetAxis("Mouse X") * rotateSpeed, Space.World);
        }
    }
}
