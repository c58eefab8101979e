/*
 * Deactivates this object at start for users who are not admins, and also destroys it when
 * destroyObject is set.
 */
using UnityEngine;

public class OnlyForAdmin : MonoBehaviour
{
    public bool destroyObject = false;

    void Start()
    {
        // if admin, activate.
        if (!Managers.FirebaseManager.instance.userInfoManager.isUserAdmin()) // no admin
        {
            // deactivate
            gameObject.SetActive (false);

            if (destroyObject)
                Destroy(gameObject);
        }
    }
}
