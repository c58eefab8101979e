/*
 * Routes the user onward from this screen: to sign-in when no refresh token is stored or the user
 * info lookup fails, and to the staging scene otherwise.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using CodeStage.AntiCheat.Storage;
using Managers;

public class RecoSpecsHelper : MonoBehaviour
{

    // Start is called before the first frame update
    void Start()
    {

        
    }

    public void CheckRefreshToken() {

        // This is stored first, so the flag is saved even on the paths that send the user to
        // sign-in.
        ObscuredPrefs.SetBool("shownRecoSpecs", true);

        if (FirebaseManager.instance.tokenManager.refreshToken == "") {
            ToastManager.instance.ShowToast("Please sign in");
            SceneManager.LoadScene("SignInScene");
            return;
        }

        FirebaseManager.instance.userInfoManager.GetLocalUserInfo(
            (userInfo) => {
                ToastManager.instance.ShowToast("Welcome back!");
                SceneManager.LoadScene("StagingScene");
            },
            (error) => {
                ToastManager.instance.ShowToast("Please sign in. Error: " + error.Message);
                // The token is dropped before leaving, so the next check takes the empty-token
                // branch straight to sign-in.
                FirebaseManager.instance.tokenManager.DisposeRefreshToken();
                SceneManager.LoadScene("SignInScene");
            }
        );
    }
}
