/*
 * Drives two call-to-action panels through a static instance: a general one with a message and an
 * optional button that invokes a stored UnityEvent, and a vendor panel of link buttons.
 * ShowCTA(true) hides the vendor panel and ShowVendorCTA hides the general one, so only the last
 * one shown stays up. Start hides both panels, and the link handlers read the URLs stored by the
 * most recent ShowVendorCTA call.
 */
using TMPro;
using UnityEngine;
using Managers;
using System.Collections;
using UnityEngine.Events;
using System.Collections.Generic;
using System;
using Serializables;

public class CTAHelper : MonoBehaviour
{
    public static CTAHelper instance;
    public TextMeshProUGUI buttonTextObject;
    public TextMeshProUGUI actionTextObject;

    public GameObject CTAContent;
    public GameObject ButtonObject;
    [Header("Vendor Specific")]
    public GameObject CTAContent_Vendor;
    public GameObject catalogButton;
    public GameObject websiteButton;
    public GameObject meetingButton;
    public GameObject contactUsButton;
    public GameObject feedbackButton;

    [Header("-------------------")]
    public string catalogLink;
    public string websiteLink;
    public string meetingLink;
    public string contactUsLink;
    public string feedbackLink;

    private UnityEvent eventRef;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        instance = null;
        buttonTextObject = null;
        actionTextObject = null;
        eventRef = null;
    }

    private void Start()
    {
        ShowCTA(false);
        HideVendorCTA();
    }

    void SetupCallToAction(string actionText, string buttonText, UnityEvent myEvent, bool buttonActive = true)
    {
        actionTextObject.text = actionText;
        buttonTextObject.text = buttonText;

        // Regenerates the text mesh right away so its layout reflects the new message within this
        // frame.
        actionTextObject.ForceMeshUpdate();

        if(buttonActive)
        {
            ButtonObject.SetActive(true);
        } else
        {
            ButtonObject.SetActive(false);
        }
        
        // Kept for OnButtonClicked, which throws until this has run once because eventRef starts
        // null.
        eventRef = myEvent;
    }

    public void SetupAndShowCTA(string actionText, string buttonText, UnityEvent myEvent, bool buttonActive = true)
    {
        SetupCallToAction(actionText, buttonText, myEvent, buttonActive);
        ShowCTA(true);
    }

    public void ShowVendorCTA(string catalogURL, string websiteURL, string meetingURL, string contactURL, string feedbackURL = "")
    {
        // Every URL argument must be non-null, since Trim is called on each one; a whitespace-only
        // value trims to empty and hides its button.
        catalogLink = catalogURL.Trim();
        websiteLink = websiteURL.Trim();
        meetingLink = meetingURL.Trim();
        contactUsLink = contactURL.Trim();
        feedbackLink = feedbackURL.Trim();

        // All buttons are enabled first and then each one with an empty link is turned off, so
        // buttons left over from an earlier vendor do not linger.
        catalogButton.SetActive(true);
        websiteButton.SetActive(true);
        meetingButton.SetActive(true);
        contactUsButton.SetActive(true);
        feedbackButton.SetActive(true);

        if(string.IsNullOrEmpty(catalogLink))
        {
            catalogButton.SetActive(false);
        }
        if(string.IsNullOrEmpty(websiteLink))
        {
            websiteButton.SetActive(false);
        }
        if(string.IsNullOrEmpty(meetingLink))
        {
            meetingButton.SetActive(false);
        }
        if(string.IsNullOrEmpty(contactUsLink))
        {
            contactUsButton.SetActive(false);
        }
        if(string.IsNullOrEmpty(feedbackLink))
        {
            feedbackButton.SetActive(false);
        }

        CTAContent.SetActive(false);
        CTAContent_Vendor.SetActive(true);
    }

    public void HideVendorCTA()
    {
        CTAContent_Vendor.SetActive(false);
    }

    public void OpenCatalog()
    {
        StartCoroutine(ShowPDF());
    }

    IEnumerator ShowPDF()
    {
        yield return new WaitForEndOfFrame();
    }

    public void OpenWebsite()
    {
        OpenThisURL(websiteLink);
    }

    public void OpenMeeting()
    {
        OpenThisURL(meetingLink);
    }

    public void OpenContactUs()
    {
        // The contact link is treated as an email address and copied to the clipboard rather than
        // opened.
        GUIUtility.systemCopyBuffer = contactUsLink;
        ToastManager.instance.showToast("Email address copied to clipboard");
    }

    public void OpenFeedback()
    {
        OpenThisURL(feedbackLink);
    }

    public void ShowCTA(bool state)
    {
        CTAContent.SetActive(state);
        if(state)
        {
            CTAContent_Vendor.SetActive(false);
        }
    }

    public void OnButtonClicked()
    {
        eventRef.Invoke();
    }

    public void OpenThisURL(string url)
    {
        if (!url.Contains("http"))
        {
            url = "http://" + url;
        }
        Application.OpenURL(url);
    }
}
