/*
 * Lets a player drag an object with the mouse across the horizontal plane at height zero, keeping
 * the grab point under the cursor and taking ownership of its PhotonView on press. OnMouseDown
 * sets up the plane, offset and ownership, then Update moves the object each frame until the left
 * button is released. The static CameraRotateScript.isDragging flag stays true for that span.
 * Reset returns the object to the pose captured in Start.
 */
using GARRANEXCameraControls;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;
using UnityEngine.EventSystems;

public class DraggableObject : MonoBehaviour
{
    private bool dragging = false;
    private Plane newPlane;
    private Vector3 offset;

    private PhotonView myPhotonView;
    private EventSystem currentES;

    private Camera myCamera;

    private Vector3 startPos;
    private Quaternion startRot;

    public bool resetRotation = true;
    public bool useOffset = true;

    void Start()
    {
        myPhotonView = GetComponent<PhotonView>();
        currentES = EventSystem.current;
        myCamera = CameraRotateScript.instance.myCamera;
        startPos = transform.position;
        startRot = transform.rotation;
    }
    public void Reset()
    {
        // Only the master client resets, requesting ownership first when the view has no owner or
        // another player's id owns it.
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }
        if (myPhotonView.Owner == null || (myPhotonView.Owner.UserId != PhotonNetwork.LocalPlayer.UserId))
        {
            myPhotonView.RequestOwnership();
        }
        transform.position = startPos;
        transform.rotation = startRot;
    }

    private void OnMouseDown()
    {
        // Clicks that land on UI elements do not start a drag.
        if (currentES.IsPointerOverGameObject())
            return;

        if (resetRotation)
            transform.rotation = Quaternion.identity;

        dragging = true;
        CameraRotateScript.isDragging = true;

        newPlane = new Plane(Vector3.up, Vector3.up * (0));

        offset = new Vector3(0, 0, 0);
        if(useOffset)
        {
            Ray camRay = myCamera.ScreenPointToRay(Input.mousePosition);
            float distance;
            if (newPlane.Raycast(camRay, out distance))
            {
                // Offset from the hit point to the object, e.g. object at (2,0,3) and hit at
                // (1.5,0,3) gives (0.5,0,0), so the object keeps its place relative to the cursor
                // instead of jumping to it.
                offset = transform.position - camRay.GetPoint(distance);
            }
            else
            {
                offset = new Vector3(0, 0, 0);

            }
        }


        // Objects without a PhotonView are still dragged, with no ownership request.
        if (myPhotonView)
        {
            if (myPhotonView.Owner == null)
            {
                myPhotonView.RequestOwnership();
            }
            else
            {
                if (myPhotonView.Owner.UserId != PhotonNetwork.LocalPlayer.UserId)
                {
                    myPhotonView.RequestOwnership();
                }
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!dragging || !this.enabled)
            return;

        // Releasing the button ends the drag, but the position is still updated once more in this
        // frame.
        if (Input.GetMouseButtonUp(0))
        {
            dragging = false;
            CameraRotateScript.isDragging = false;
        }

        Ray camRay = myCamera.ScreenPointToRay(Input.mousePosition);
        float newDistance;
        if (newPlane.Raycast(camRay, out newDistance))
        {
            transform.position = camRay.GetPoint(newDistance) + offset;
        }
    }
}
