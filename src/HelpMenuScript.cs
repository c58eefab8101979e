/*
 * Backs the help menu buttons: one swaps the menu for the help tips, the others open the tutorial
 * video or the online guide in the system browser.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Photon.Pun;

public class HelpMenuScript : MonoBehaviour
{
    string videoURL = "https://youtu.be/v-2_QSF-0CA";
    string guideURL = "https://help.example/";

    public GameObject helpMenu;
    public GameObject helpContent;

    /// <summary>
    /// Hides the menu as the tips appear.
    /// </summary>
    public void ShowHelpTips(){
        helpMenu.SetActive(false);
        helpContent.SetActive(true);

    }

    public void ShowVideoTutorials(){
        Application.OpenURL(videoURL);
    }

    public void ShowGuide(){
        Application.OpenURL(guideURL);
    }

    public void ShowHelpMenu(){

    }
}
