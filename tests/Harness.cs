// What every test starts from: a fresh engine, a fresh data folder, the backend stand-in's seed data and
// the start's scenes; and the visitor's hands (type, click) and the way into the venue.
using System;
using System.IO;
using StandIn.Backend;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class VenueTest : IDisposable
{
    /// <summary>The test's own data folder: the program's persistent data, and files the backend serves from its files folder.</summary>
    protected readonly string data = Directory.CreateTempSubdirectory("venue-test").FullName;

    protected VenueTest()
    {
        BackendServer.Start(data);
        BackendAddress.Install();
        Engine.Reset();
        Application.persistentDataPath = data;
        Scenes.Register();
    }

    public void Dispose()
    {
        Engine.Reset();
        Directory.Delete(data, true);
    }

    protected static string ActiveScene => SceneManager.GetActiveScene().name;
    protected static string Toast => ToastManager.instance.toastMessage.text;

    protected static GameObject Find(string name) =>
        GameObject.Find(name) ?? throw new InvalidOperationException(name + " is not in the scene");

    protected static void Click(string name) => Find(name).GetComponent<IPointerClickHandler>().OnPointerClick(new PointerEventData());

    protected static void Type(string name, string text) => Find(name).GetComponent<TMP_InputField>().text = text;

    protected static void Until(Func<bool> condition, float seconds = 30) => Assert.True(Engine.RunUntil(condition, seconds), "timed out");

    /// <summary>Starts the program at the launch scene and runs until the given scene is showing.</summary>
    protected static void Launch(string untilScene)
    {
        SceneManager.LoadScene(Scenes.Launch);
        Until(() => ActiveScene == untilScene);
    }

    /// <summary>A first start: through the recommended specs to the sign-in scene.</summary>
    protected static void ToSignIn()
    {
        Launch("RecommendedSpecs");
        Click("ContinueButton");
        Until(() => ActiveScene == "SignInScene");
    }

    /// <summary>Signs in with the key from the sign-in scene and waits for the given scene.</summary>
    protected static void SignIn(string key, string untilScene = "StagingScene")
    {
        ToSignIn();
        Type("KeyInput", key);
        Click("SignInButton");
        Until(() => ActiveScene == untilScene);
    }

    /// <summary>Signs in and presses GO, then waits until the local avatar stands in the venue.</summary>
    protected static void EnterVenue(string key = "MEMBER-KEY-1")
    {
        SignIn(key);
        Until(() => Find("GoButton").GetComponent<UnityEngine.UI.Button>().interactable);
        Click("GoButton");
        Until(() => ActiveScene == Scenes.Venue && PlayerAnimationManager.instance != null);
    }
}
