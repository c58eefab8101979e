/*
 * Validates a name form and sends the names, organisation and category to the token manager's
 * UpdateRefreshTokenFromKey together with the last key entered at sign-in. The result is chosen by
 * substrings of the error message. A message containing "7:" leads to a second call with empty
 * detail strings, then a user-info fetch, then StagingScene. Other errors show as toasts. The
 * Enforce methods are input-change handlers that rewrite a field into the allowed form.
 */
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;
using System.Text.RegularExpressions;

public class UserDetailsHandler : MonoBehaviour
{
    public TMP_InputField firstNameIF;
    public TMP_InputField lastNameIF;

    public TMP_InputField orgIF;
    public TMP_Dropdown categoryDropdown;

    public void CreateAccountFromUserDetails()
    {
        // Only empty fields are rejected here. The names are trimmed later, when they are passed
        // to the call.
        if (string.IsNullOrEmpty(firstNameIF.text) || string.IsNullOrEmpty(lastNameIF.text))
        {
            ToastManager.instance.showToast("Enter a first and last name");
            return;
        }

        // skipAuth skips the network call and the loading indicator and goes straight to the
        // staging scene.
        if (AppManager.instance.skipAuth)
        {
			SceneManager.LoadScene("StagingScene");
			return;
        }

        LoadingIndicator.instance.ShowLoadingIndicator(true);

        string orgInput = "";
        string categoryInput = "";

        if (orgIF != null)
        {
            orgInput = orgIF.text.Trim();
        }

        if (categoryDropdown != null)
        {
            // Sends the visible label of the selected option, not its index.
            categoryInput = categoryDropdown.options[categoryDropdown.value].text;
        }

		Managers.FirebaseManager.instance.tokenManager.UpdateRefreshTokenFromKey(APIs.AuthAPI.lastInputtedKey, () =>
		{
			ToastManager.instance.ShowToast("Signed in with user details but I shouldn't be here!");
		}, (error, block) =>
		{
			// The substring checks run in order: "4:" first, then "7:", otherwise the generic
			// branch. A message containing both goes to the first.
			if (error.Message.Contains("4:"))
			{
				ToastManager.instance.ShowToast("Created user with details but I shouldn't be here!");
			}
			else if (error.Message.Contains("7:"))
			{
				//1.attempt signin again
				Managers.FirebaseManager.instance.tokenManager.UpdateRefreshTokenFromKey(APIs.AuthAPI.lastInputtedKey, () =>
				{
					//2.get user info
					Managers.FirebaseManager.instance.userInfoManager.GetLocalUserInfo((userInfo) =>
					{
						LoadingIndicator.instance.ShowLoadingIndicator(false);
						ToastManager.instance.ShowToast("Authenticating...");
						SceneManager.LoadScene("StagingScene");
						GARRANEXDebug.Log("account created successfully + received user info");
					}, error3 =>
					{
						ToastManager.instance.ShowToast("Please sign in. Error: " + error3.Message);
						GARRANEXDebug.Log("Error getting user info after account creation success");
						// The stored refresh token is dropped before returning the user to
						// sign-in.
						Managers.FirebaseManager.instance.tokenManager.DisposeRefreshToken();
						UnityEngine.SceneManagement.SceneManager.LoadScene("SignInScene");
					});
				}, (error2, blocked2) =>
				{
					// A failed retry hides the indicator and leaves the user on this form.
					ToastManager.instance.ShowToast("SI2: " + error2.Message);
					GARRANEXDebug.Log(error2);
					LoadingIndicator.instance.ShowLoadingIndicator(false);
				}, "", "", "", "");
			}
			else
			{
				GARRANEXDebug.Log(error);
				ToastManager.instance.ShowToast(error.Message);
				if (error.Message.Contains("401"))
				{
					SceneManager.LoadScene("SigninScene");
				}
				// The generic branch always hides the indicator, whether or not the scene changes.
				LoadingIndicator.instance.ShowLoadingIndicator(false);
			}

		}, 
		firstNameIF.text.Trim(), lastNameIF.text.Trim(), orgInput, categoryInput);
    }


    public void EnforceFirstName(string firstNameText)
    {
        if(!string.IsNullOrEmpty(firstNameText))
        {
            if (firstNameText.Length > 0)
            {
                // Keeps the leading run of word characters and hyphens. For example, "Ann Marie"
                // becomes "Ann". Text that starts with anything else, such as a space, matches
                // nothing and clears the field.
                Match match = Regex.Match(firstNameText, @"^([\w\-]+)");
                firstNameIF.text = match.Value;
            }
        }
    }

    public void EnforceLastName(string lastNameText)
    {
        if (!string.IsNullOrEmpty(lastNameText))
        {
            if (lastNameText.Length > 0)
            {
                Match match = Regex.Match(lastNameText, @"^([\w\-]+)");
                lastNameIF.text = match.Value;
            }
        }
    }

	public void EnforceLastInitial(string lastNameText)
	{
		if (!string.IsNullOrEmpty(lastNameText))
		{
			if (lastNameText.Length > 0)
			{
				// Replaces the field with its first character in upper case. For example, "smith"
				// becomes "S".
				lastNameIF.text = lastNameText[0].ToString().ToUpper();
			}
		}
	}
}
