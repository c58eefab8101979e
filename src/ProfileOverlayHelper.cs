using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Managers;
using UnityEngine.SceneManagement;

public class ProfileOverlayHelper : MonoBehaviour
{
    public GameObject buttonGroup;  // need this to allow turning off signout and delete buttons
    public GameObject deleteConfirmationGroup;
    public GameObject blockerPanel;
    public TMP_InputField keyToDeleteIF;

    [Header("Deets")]
    public TextMeshProUGUI panelTitle;
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI userTypeText;
    public TextMeshProUGUI orgText;
    public TMP_Dropdown categoryDropdown;

    void OnEnable()
    {
        buttonGroup.SetActive(true);
        UpdateDeets();
        deleteConfirmationGroup.SetActive(false);
        blockerPanel.SetActive(false);
    }

    private void OnDisable() 
    {
        buttonGroup.SetActive(true);
        deleteConfirmationGroup.SetActive(false);
    }

    private void UpdateDeets() 
    {
        Serializables.UserInfo thisUserInfo;

        if (AppManager.instance.skipAuth) {
            return;
        }

        UserInfoManager thisUserInfoManager = FirebaseManager.instance.userInfoManager;

        panelTitle.text = "Profile";
        nameText.text = "";
        orgText.text = "";
        userTypeText.text = "";

        FirebaseManager.instance.userInfoManager.GetLocalUserInfo(
            (userInfo) => {
                thisUserInfo = userInfo; // probably not needed
                nameText.text = thisUserInfoManager.GetNickName();
                orgText.text = thisUserInfoManager.GetOrg();
                
                string thisUserType = "User Type: " + thisUserInfoManager.GetUserType();
                userTypeText.text = thisUserType;
                if (thisUserType.ToLower().Contains("admin")) {
                    panelTitle.text = "Profile (admin)";
                }
            },
            (error) => {
                Debug.Log(error);
                ToastManager.instance.ShowToast(error.Message);
                if (error.Message.Contains("401"))
                {
                    //Invalid JWT format
                    SceneManager.LoadScene("SigninScene");
                }
            }
        );

    }

    public void SignOutClicked() {

        FirebaseManager.instance.userInfoManager.GetLocalUserInfo(
            (userInfo) => {
               FirebaseManager.instance.tokenManager.SignOut(
                    userInfo.privateInfo.unChangeableInfo.key,
                    () => {
                        // signout succeeded
                        blockerPanel.SetActive(true);
                        ToastManager.instance.ShowToast("Signing out and closing the app.");

                        
                        StartCoroutine(QuitWithDelay());


                    },
                    (error) => {
                        Debug.Log(error);
                        ToastManager.instance.ShowToast(error.Message);
                    }
                );
            },
            (error) => {
                Debug.Log(error);
                ToastManager.instance.ShowToast("SignOut Error2: " + error.Message);
            }
        );
    }


    public void DeleteClicked() {

        // show delete confirmation

        // hide buttons
        buttonGroup.SetActive(false);

        deleteConfirmationGroup.SetActive(true);


    }

    public void ConfirmDeleteClicked() {
        if (string.IsNullOrEmpty(keyToDeleteIF.text)) {
            return;
        }

        string thisKey = keyToDeleteIF.text.Trim();
        LoadingIndicator.instance.ShowLoadingIndicator(true, "Processing request...");
        FirebaseManager.instance.tokenManager.DeleteAccount(
            thisKey,
            () => {
                Debug.Log("Account deleted");
                ToastManager.instance.ShowToast("Account deleted. Closing the app.");
                LoadingIndicator.instance.ShowLoadingIndicator(false);
                FirebaseManager.instance.tokenManager.DisposeRefreshToken();


                blockerPanel.SetActive(true);
                StartCoroutine(QuitWithDelay());

            },
            (error) => {
                LoadingIndicator.instance.ShowLoadingIndicator(false);
                Debug.Log(error);
                ToastManager.instance.ShowToast("ConfirmDelete Error: " + error.Message);
            }
        );
    }

    private IEnumerator QuitWithDelay()
    {
        yield return new WaitForSecondsRealtime(3); 
        

        #if UNITY_EDITOR
        // Application.Quit() does not work in the editor so
        // UnityEditor.EditorApplication.isPlaying need to be set to false to end the game
        UnityEditor.EditorApplication.isPlaying = false;
        #else
        Application.Quit();
        #endif
    }

    public void OnCategoryChanged(int index)
    {
        string categoryName = categoryDropdown.options[index].text;

        FirebaseManager.instance.userInfoManager.SetUserCategory(categoryName, 
        () => {
            ToastManager.instance.showToast("Category changed!");
        },
        (error) => {
            ToastManager.instance.showToast("Category changed (local)");
        });
    }


}
