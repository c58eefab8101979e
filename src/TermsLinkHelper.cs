/*
 * Opens the terms URL from remote config when it is non-empty, with whitespace trimmed off.
 */
using UnityEngine;
using Unity.RemoteConfig;

public class TermsLinkHelper : MonoBehaviour
{
	public void OnTermsClick()
	{
		if (!string.IsNullOrEmpty(ConfigManager.appConfig.GetString("termsURL", "")))
		{
			Application.OpenURL(ConfigManager.appConfig.GetString("termsURL", "").Trim());
		}
	}
}
