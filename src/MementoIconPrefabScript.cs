/*
 * Sets up a memento icon by trimming the key, loading a Sprite from the Resources folder
 * "mementos/" under that key, and showing the key as the title. Start applies the inspector
 * default.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MementoIconPrefabScript : MonoBehaviour
{
    public string myMementoKey = "Singapore";
    public TextMeshProUGUI iconText;
    public Image iconImage;

    void Start() {
        SetupThisMementoIcon(myMementoKey);
    }

    /// <summary>
    /// If no sprite exists under that key, Resources.Load returns null and the image is left
    /// without a sprite.
    /// </summary>
    public void SetupThisMementoIcon(string key) {
        // trim key
        myMementoKey = key.Trim();

        // update icon text and sprite
        Sprite thisSprite = Resources.Load("mementos/" + myMementoKey, typeof(Sprite)) as Sprite;

        iconText.text = myMementoKey;
        iconImage.sprite = thisSprite;
    }

    public void SetColor(Color thisColor) {
        iconImage.color = thisColor;
    }

    public void ShowTitle(bool state) {
        iconText.gameObject.SetActive(state);
    }
}
