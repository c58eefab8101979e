/*
 * Each late update, turns the object to match the player camera's orientation, skipping while its
 * renderer is off-screen; it removes itself when no scene references exist.
 */
using UnityEngine;

public class CameraFacingBillboard : MonoBehaviour
{
    public Camera m_Camera;
    public Renderer myRend;

    private void Awake()
    {
        if(EnvSceneReferences.instance == null)
        {
            Destroy(this);
            return;
        }

        m_Camera = EnvSceneReferences.instance.playerCam;
    }

    private void OnDestroy()
    {
        myRend = null;
        m_Camera = null;
    }

    void LateUpdate()
    {
        if (myRend != null)
        {
            if (!myRend.isVisible)
                return;
        }
        
        if (m_Camera.gameObject.activeInHierarchy)
        {
            // Looking at a point one unit along the camera's forward makes the object's forward
            // parallel to the camera's, rather than aimed at the camera.
            transform.LookAt(transform.position + m_Camera.transform.rotation * Vector3.forward,
                         m_Camera.transform.rotation * Vector3.up);
        }
    }
}
