/*
 * Turns shadows off globally while this camera renders, then restores the saved quality setting.
 */
using UnityEngine;

public class NoShadowsCam : MonoBehaviour {
	void OnPreRender()
	{
		_cachedShadowQuality = QualitySettings.shadows;
		QualitySettings.shadows = ShadowQuality.Disable;
	}
	void OnPostRender()
	{
		QualitySettings.shadows = _cachedShadowQuality;
	}

	private ShadowQuality _cachedShadowQuality;
}
