/*
 * Free-fly camera that acts only while Left Shift is held: mouse motion turns it, and the
 * Horizontal and Vertical axes move it along its own right and forward directions by speed each
 * frame.
 */
using UnityEngine;

public class FlyCamera : MonoBehaviour
{
    public float speed = 1f;
    public float mouseSpeed = 4f;

    Vector3 _angles;
    
    void OnEnable()
    {
        // Angles are cached on enable and then accumulated, so pitch and yaw build up from this
        // start.
        _angles = transform.eulerAngles;
    }
    
    void OnDisable()
    {
    }
    
    void Update()
    {
        if(Input.GetKey(KeyCode.LeftShift))
        {
            _angles.x -= (Input.GetAxis("Mouse Y")) * mouseSpeed;
            _angles.y += (Input.GetAxis("Mouse X")) * mouseSpeed;
            transform.eulerAngles = _angles;

            transform.position += Input.GetAxis("Horizontal") * speed * transform.right;
            transform.position += Input.GetAxis("Vertical") * speed * transform.forward;
        }

        
    }
}
