/*
 * Opens the URL set on this component when OpenMyURL is called.
 */
using UnityEngine;

public class OpenURLHelper : MonoBehaviour
{
    public string myURL;

    public void OpenMyURL () {
        Application.OpenURL(myURL);
    }
}
