/*
 * Scene-persistent singleton holding app-wide mode flags, prefab references, position and rotation
 * caches and a table of label colours. Other scripts read it through instance; for example,
 * AgoraVoiceHelper picks single-channel, 1D or 2D multi-channel voice from multiChannelVoice and
 * is2dMultiChannel, and gives up voice when singlePlayerMode or noVoice is set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Threading;
using System.Globalization;
using UnityEngine.CrashReportHandler;
using CodeStage.AntiCheat.Storage;

public class AppManager : MonoBehaviour
{
    public static AppManager instance = null;
    public static bool isTyping;
    public static bool mouseBusy;
   
    public bool singlePlayerMode;

    [Header("IMPORTANT!")]
    public bool multiChannelVoice;
    public bool is2dMultiChannel;

    [Header("For testing")]
    public bool skipAuth;
    public bool noVoice;
    public bool autoTest;

    [Header("For more privacy")]
    public bool garranexOnly;

    [Header("Player prefab references")]
    public GameObject playerNamePrefabRef;
    public GameObject playerMarkerPrefab;
    public GameObject otherPlayerMarkerPrefab;
    public GameObject speechIndicatorPrefab;

    //PLAYER AVATAR NAME TRACKING HERE
    public static List<string> avatarNames = new List<string>();


    [Header("3D Voice Falloff")]
    public AnimationCurve falloffCurve;
    public GameObject falloffIndicatorPrefab;

    public static bool doubleClickNavDone; 

    public static string currentRoom;

    public Dictionary<string, Vector3> positionCache = new Dictionary<string, Vector3>();
    public Dictionary<string, Quaternion> rotationCache = new Dictionary<string, Quaternion>();

    void Awake()
    {
        // The first instance wins; any later copy destroys its GameObject.
        if(instance == null) 
        {
            instance = this;
        }
        else if(instance != this)
        {
            Destroy(gameObject);
        }

        DontDestroyOnLoad(gameObject); 

        // The original culture and system language go into crash report metadata before the thread
        // culture is replaced, so reports show the device's real settings.
        CrashReportHandler.SetUserMetadata("culture", Thread.CurrentThread.CurrentCulture.ToString());
        CrashReportHandler.SetUserMetadata("lang", Application.systemLanguage.ToString());
        // Fixes number and date formatting on this thread to the "en-SG" culture, whatever the
        // device is set to.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-SG");
        Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-SG");
    }

    void Start()
    {
        // Clears all ObscuredPrefs once per install; after that the marker key stops the purge
        // from running again.
        if(!ObscuredPrefs.HasKey("purgeOldPrefs_210202"))
        {
            ObscuredPrefs.DeleteAll();
            ObscuredPrefs.SetBool("purgeOldPrefs_210202", true);
        }

        // A five-character key from GARRANEXUtils.GenerateShortKey, made once per app start
        // because this object persists across scenes.
        chatGeneratedID = GARRANEXUtils.GenerateShortKey(5);

    }
    public string chatGeneratedID;

    [Header("Auth type")]
    [Tooltip("False = key based if skip auth is off")]
    public bool passwordAuth;


    [Header("Optional player color codes")]
    public Dictionary<string, Color> playerColorCodes = new Dictionary<string, Color>
    { 
        { "default", Color.grey },
        { "test", Color.green },
        { "Staff", new Color(0.39215687f, 0.105882354f, 0.31764707f)},
        { "First Year", new Color(0.003921569f, 0.38431373f, 0.34117648f)},
        { "Second Year", new Color(0f, 0.20392157f, 0.6392157f)},
        { "Alumni", Color.black},
        { "Graduate Certificate", new Color(0.30588236f, 0.03137255f, 0.5764706f) },
        { "Guest", Color.grey}
    };
}
