/*
 * Shows one toast message on a canvas that persists across scenes and hides it after three
 * unscaled seconds. Each show method sets the text, stops the running ShowHideToast by name and
 * restarts it, so a new toast resets the timer instead of stacking. The first instance survives
 * scene loads, and later copies destroy themselves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ToastManager : MonoBehaviour
{
	public GameObject toastCanvas;
	public TextMeshProUGUI toastMessage;
	public Image background;
	public static ToastManager instance;

	bool isShowing = false;

	public Color normal;
	public Color positive;
	public Color negative;

	void Awake()
	{
		if (instance == null) {
			instance = this;
		}
		else if (instance != this) {
			Destroy(gameObject);
		}

		DontDestroyOnLoad(gameObject);

		toastCanvas.SetActive(false);
	}

	IEnumerator ShowHideToast()
	{
		toastCanvas.SetActive(true);
		yield return new WaitForSecondsRealtime(3);
		toastCanvas.SetActive(false);
	}

	public void showToastFromInputField(TMP_InputField thisInputField)
	{
		toastMessage.text = thisInputField.text;
		// StopCoroutine by string only stops coroutines started by name, which is why every start
		// here uses the string form.
		StopCoroutine("ShowHideToast");
		StartCoroutine("ShowHideToast");
	}

	public void HideToastNow()
	{
		// Also stops any pending hide timer, so the canvas stays hidden.
		StopAllCoroutines();
		toastCanvas.SetActive(false);
	}

	public void showToast(string thisString)
	{
		toastMessage.text = thisString;
		StopCoroutine("ShowHideToast");
		StartCoroutine("ShowHideToast");
	}

	public void ShowToast(string thisString)
	{
		toastMessage.text = thisString;
		StopCoroutine("ShowHideToast");
		StartCoroutine("ShowHideToast");
	}

	/// <summary>
	/// A color of 1 gives positive, 2 gives negative and any other value gives normal. With
	/// autoRemove false, the canvas stays up until HideToastNow or a later toast that hides itself.
	/// </summary>
	public void ShowToast(string thisString, int color = 0, bool autoRemove = true, bool forceShow = false)
	{
		if (isShowing && !forceShow)
			return;

		toastMessage.text = thisString;

		if (color == 1)
		{
			background.color = positive;
		}
		else if (color == 2)
		{
			background.color = negative;
		}
		else
		{
			background.color = normal;
		}

		StopCoroutine("ShowHideToast");
		if (autoRemove)
			StartCoroutine("ShowHideToast");
		else
			toastCanvas.SetActive(true);
	}
}
