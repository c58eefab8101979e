/*
 * Loads two poster toggles each time the panel is enabled. The posters-shown flag is read from and
 * written to the space data service through FirebaseManager, while the hidden-posters flag lives
 * in ObscuredPrefs and defaults to on. Changes tell NetworkedPosterHelper to refresh posters.
 */
using UnityEngine;
using UnityEngine.UI;
using Managers;
using CodeStage.AntiCheat.Storage;

public class PosterShowHideHelper : MonoBehaviour
{
	public Toggle showPosterToggle;
	public Toggle showHiddenToggle;
	// Start is called before the first frame update
	void Start()
    {
		
    }

	void OnEnable()
    {
		// Both toggles are set without notify, so loading stored values does not fire the change
		// handlers and write them back.
		GetPosterShowHideData();
		showHiddenToggle.SetIsOnWithoutNotify(ObscuredPrefs.GetBool("showHiddenPosters", true));
	}

    public void OnShowPosterToggled(bool val)
    {
		SetPosterShowHideData();
    }
    public void OnShowHiddenToggled(bool val)
    {
		ObscuredPrefs.SetBool("showHiddenPosters", val);
		NetworkedPosterHelper.instance.RefreshAllHiddenPosters();
	}


	/// <summary>
	/// NetworkedPosterHelper is told only after the write succeeds; a failure is only logged.
	/// </summary>
	private void SetPosterShowHideData()
	{
		FirebaseManager.instance.spaceDataManager
			  .SetPostersShown(showPosterToggle.isOn, () =>
			  {
				  NetworkedPosterHelper.instance.OnAllPosterShowHideChanged();

			  }, error =>
			  {
				  GARRANEXDebug.LogError("Space data error: " + error);
			  });
	}

	void GetPosterShowHideData()
	{
		FirebaseManager.instance.spaceDataManager
		  .GetPostersShown(state =>
		  {
			  showPosterToggle.SetIsOnWithoutNotify(state);

		  }, error =>
		  {
			  Debug.Log("Space data error: " + error);
			  ToastManager.instance.ShowToast("Space data error " + error.Message);
		  });

	}

}
