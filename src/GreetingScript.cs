/*
 * Sets a greeting from the local clock and the signed-in user's first name, or a fixed name when
 * auth is skipped.
 */
using UnityEngine;
using TMPro;
using System;
using Managers;

public class GreetingScript : MonoBehaviour
{
    public TextMeshProUGUI greetingText;

    // Start is called before the first frame update
    void Start()
    {
        int hourNow = DateTime.Now.Hour;

        string greeting = "";
        // Hours 0 to 11 are morning, 12 to 16 afternoon and 17 on evening; e.g. 16:59 reads
        // afternoon and 17:00 evening.
        if (hourNow < 12)
        {
            greeting = "Good morning, ";
        }
        else if (hourNow < 17)
        {
            greeting = "'Afternoon, ";
        }else
        {
            greeting = "Good evening, ";
        }
        if (AppManager.instance.skipAuth)
        {
            greetingText.text = greeting + "Skip!";
        }
        else
        {
            greetingText.text = greeting + FirebaseManager.instance.userInfoManager.GetFirstName();
        }
    }


}
