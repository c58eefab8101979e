/*
 * Shows a goodbye toast and quits the application when the exit button is clicked.
 */
using UnityEngine;

public class ExitScript : MonoBehaviour
{
    public void ExitClicked()
    {
        ToastManager.instance.showToast("Bye bye!");
        Application.Quit();
    }
}
