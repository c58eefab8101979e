// Starts the program as the engine would: the backend stand-in, the scenes, then the frame loop.
// What a visitor types or clicks comes from standard input, one command a line:
//   type <input field> <text> | click <name> | key <KeyCode>[+<KeyCode>...] [<seconds>] | enter <zone> | exit <zone>
//   | slide <slider> <value> | wait <seconds> | list | quit
// Flags: --password (password sign-in), --multichannel (multi-channel voice), --voice-test (the voice test
// screen), --master (the master widget).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using StandIn.Backend;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Program
{
    static void Main(string[] args)
    {
        BackendServer.Start(Application.persistentDataPath, keepDatabase: true);
        BackendAddress.Install();
        Engine.echo = true;
        Scenes.Register();
        Scenes.masterWidget = args.Contains("--master");
        SceneManager.LoadScene(args.Contains("--voice-test") ? Scenes.VoiceTest : Scenes.Launch);
        Engine.Step();
        if (args.Contains("--password")) AppManager.instance.passwordAuth = true;
        if (args.Contains("--multichannel")) AppManager.instance.multiChannelVoice = true;

        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) commands.Add(line);
            commands.CompleteAdding();
        }) { IsBackground = true }.Start();

        string command = null;
        float tryUntil = 0;
        while (!Engine.quitRequested && !(commands.IsCompleted && command == null))
        {
            if (command == null && commands.TryTake(out command)) tryUntil = Time.time + 10;
            if (command != null)
            {
                // a command whose button or field is not on screen yet waits for it, as a visitor would
                bool? done = Run(command.Trim());
                if (done == false) break;
                if (done == true || Time.time > tryUntil)
                {
                    if (done == null) Console.WriteLine("? " + command);
                    command = null;
                }
            }
            Frame();
            Thread.Sleep(TimeSpan.FromSeconds(Engine.frameTime));
        }
        Engine.Quit();
        BackendServer.Stop();
    }

    static string shownToast;

    static void Frame()
    {
        Engine.Step();
        var toast = ToastManager.instance;
        string text = toast != null && toast.toastCanvas.activeSelf ? toast.toastMessage.text : null;
        if (text != null && text != shownToast) Console.WriteLine("[toast] " + text);
        shownToast = text;
    }

    /// <summary>True when done, false to quit, null when it can't be done (yet).</summary>
    static bool? Run(string command)
    {
        string[] parts = command.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return true;
        string verb = parts[0], rest = parts.Length > 1 ? parts[1] : "";
        // type and slide name an object, then a value; the other commands name it with the rest of the line
        int split = verb == "type" ? rest.IndexOf(' ') : verb == "slide" ? rest.LastIndexOf(' ') : -1;
        string value = split < 0 ? "" : rest.Substring(split + 1);
        GameObject target = rest == "" ? null : GameObject.Find(split < 0 ? rest : rest.Substring(0, split));
        switch (verb)
        {
            case "type" when target != null && target.GetComponent<TMP_InputField>() is TMP_InputField field:
                field.Select();
                field.text = value;
                EventSystem.current?.SetSelectedGameObject(null);
                break;
            case "type" when target != null && target.GetComponent<InputField>() is InputField legacyField:
                legacyField.text = value;
                break;
            case "click" when target != null && target.GetComponent<IPointerClickHandler>() is IPointerClickHandler clickable
                && target.GetComponent<Selectable>()?.interactable != false:
                clickable.OnPointerClick(new PointerEventData());
                break;
            case "click" when target != null && target.GetComponent<IPointerUpHandler>() is IPointerUpHandler released:
                // a switch that acts on the release of the press (the HD and names switches)
                target.GetComponent<IPointerDownHandler>()?.OnPointerDown(new PointerEventData());
                released.OnPointerUp(new PointerEventData());
                break;
            case "click" when target != null && target.GetComponent<IPointerClickHandler>() == null:
                // a 3D object under the pointer: the mouse messages the engine sends for a click on it
                foreach (string message in new[] { "OnMouseEnter", "OnMouseDown", "OnMouseUp", "OnMouseUpAsButton" })
                    target.SendMessage(message, SendMessageOptions.DontRequireReceiver);
                break;
            case "key":
                return Press(rest) ? true : null;
            case "enter" or "exit" when target != null && target.GetComponent<Collider>() is Collider zone
                && PlayerAnimationManager.instance != null && PlayerAnimationManager.instance.GetComponent<CharacterController>() is CharacterController me:
                // the visitor's avatar walks into or out of the zone
                Engine.Trigger(verb == "enter" ? "OnTriggerEnter" : "OnTriggerExit", zone, me);
                break;
            case "slide" when target != null && target.GetComponent<Slider>() is Slider slider && float.TryParse(value, out float to):
                // a drag of the handle to the value
                target.GetComponent<IBeginDragHandler>()?.OnBeginDrag(new PointerEventData());
                slider.value = to;
                target.GetComponent<IEndDragHandler>()?.OnEndDrag(new PointerEventData());
                break;
            case "wait" when float.TryParse(rest, out float seconds):
                Wait(seconds);
                break;
            case "list":
                foreach (var c in UnityEngine.Object.FindObjectsOfType<Selectable>())
                    Console.WriteLine($"  {c.GetType().Name} {c.name}");
                break;
            case "quit":
                return false;
            default:
                return null;
        }
        return true;
    }

    static void Wait(float seconds)
    {
        for (float end = Time.time + seconds; Time.time < end;) Frame();
    }

    /// <summary>Presses keys held together (LeftShift+LeftAlt+B), for a time in seconds if one is given.</summary>
    static bool Press(string keysAndTime)
    {
        string[] args = keysAndTime.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var keys = new List<KeyCode>();
        foreach (string name in args.Length > 0 ? args[0].Split('+') : new string[0])
        {
            if (!Enum.TryParse(name, true, out KeyCode key)) return false;
            keys.Add(key);
        }
        float seconds = 0;
        if (keys.Count == 0 || args.Length > 1 && !float.TryParse(args[1], out seconds)) return false;
        if (seconds <= 0)
        {
            keys.ForEach(UnityEngine.Input.Tap);
            return true;
        }
        keys.ForEach(UnityEngine.Input.Press);
        Wait(seconds);
        keys.ForEach(UnityEngine.Input.Release);
        return true;
    }
}
