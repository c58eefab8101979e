// Starts the program as the engine would: the backend stand-in, the scenes, then the frame loop.
// What a visitor types or clicks comes from standard input, one command a line:
//   type <input field> <text> | click <button> | key <KeyCode> | wait <seconds> | list | quit
using System;
using System.Collections.Concurrent;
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
        BackendServer.Start();
        BackendAddress.Install();
        Engine.echo = true;
        Scenes.Register();
        SceneManager.LoadScene(Scenes.Launch);
        if (args.Contains("--password"))
        {
            Engine.Step();
            AppManager.instance.passwordAuth = true;
        }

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
        string[] parts = command.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return true;
        GameObject target = parts.Length > 1 ? GameObject.Find(parts[1]) : null;
        switch (parts[0])
        {
            case "type" when target != null && target.GetComponent<TMP_InputField>() is TMP_InputField field:
                field.Select();
                field.text = parts.Length > 2 ? parts[2] : "";
                EventSystem.current?.SetSelectedGameObject(null);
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
            case "key" when parts.Length > 1 && Enum.TryParse(parts[1], true, out KeyCode key):
                UnityEngine.Input.Tap(key);
                break;
            case "wait" when parts.Length > 1 && float.TryParse(parts[1], out float seconds):
                for (float end = Time.time + seconds; Time.time < end;) Frame();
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
}
