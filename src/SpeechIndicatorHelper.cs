using UnityEngine;

/// <summary>
/// On the name tag: the speaking indicator drawn around the name's background.
/// </summary>
public class SpeechIndicatorHelper : MonoBehaviour
{
    public SpriteRenderer backgroundSpriteR;
    public SpriteRenderer speechIndicatorSpriteR;
    public float indicatorPadding = 0.1f;

    public void ResizeIndicator()
    {
        speechIndicatorSpriteR.size = new Vector2(backgroundSpriteR.size.x + indicatorPadding, speechIndicatorSpriteR.size.y);
    }

    public void ShowSpeechIndicator()
    {
        speechIndicatorSpriteR.gameObject.SetActive(true);
    }

    public void HideSpeechIndicator()
    {
        speechIndicatorSpriteR.gameObject.SetActive(false);
    }
}
