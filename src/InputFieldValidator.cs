/*
 * When enforceSingleLine is set, strips carriage returns and line feeds from the TMP_InputField on
 * the same GameObject each time its value changes, and writes the result back. The component
 * removes itself in Start if there is no input field.
 */
using UnityEngine;
using TMPro;

public class InputFieldValidator : MonoBehaviour
{
    TMP_InputField myInputField;
    [Tooltip("Forces a single line of input")]
    public bool enforceSingleLine;

    string prevInput;

    void Start()
    {
        myInputField = GetComponent<TMP_InputField>();
        if (myInputField == null)
        {
            Destroy(this);
            return;
        }

        myInputField.onValueChanged.AddListener(OnTextChange);
    }

    public void OnTextChange(string inputString) {
        // Null or empty input only resets prevInput and skips the write-back.
        if (string.IsNullOrEmpty(inputString) || inputString.Length <= 0) {
            prevInput = "";
            return; 
        }

        // properly formatted input
        // enforce single line
        if (enforceSingleLine) {
            inputString = inputString.Replace("\r", "").Replace("\n", "");
        }

        // The text is written back even when enforceSingleLine is off, in which case it is
        // unchanged.
        myInputField.text = inputString;
        prevInput = inputString;
    }
}
