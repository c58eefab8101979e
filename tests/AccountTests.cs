// Jobs A1-A10: start and accounts.
using System;
using APIs;
using CodeStage.AntiCheat.Storage;
using Crosstales.OnlineCheck;
using Managers;
using StandIn.Backend;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Drives the start, sign-in and account flows end to end through the app's scenes. It clicks and
/// types into named objects, then checks toasts, the active scene, token state, stored prefs and
/// JSON read back from the database. LaunchPassword and PassGate build the password-mode path, and
/// Restart begins a second run so the stored refresh token and password can be checked. Await turns
/// a success/error callback pair into a blocking wait. WithServicesDown points the backend URL
/// variable at a failing path for part of a test and always puts it back. Tests reach shared
/// managers through FirebaseManager.instance, so the state they check is whatever the current run
/// has set up.
/// </summary>
public class AccountTests : VenueTest
{
    /// <summary>
    /// Expression-bodied, so FirebaseManager.instance is read on every access; after a Restart
    /// these reach whatever instance the new run has, never a held reference from before.
    /// </summary>
    static TokenManager Tokens => FirebaseManager.instance.tokenManager;
    static UserInfoManager Users => FirebaseManager.instance.userInfoManager;

    /// <summary>Quits and starts the program again on the same data folder and backend.</summary>
    static void Restart()
    {
        // Reset comes first, then the scene list is registered again, so the next Launch or
        // LaunchPassword can load scenes by name on the fresh engine.
        Engine.Reset();
        Scenes.Register();
    }

    /// <summary>Starts in the password sign-in mode, as the start's --password does.</summary>
    static void LaunchPassword(string untilScene)
    {
        SceneManager.LoadScene(Scenes.Launch);
        Engine.Step();
        // The flag is set after one step of the launch scene and before waiting for untilScene, so
        // the mode is in place while launch is still running.
        AppManager.instance.passwordAuth = true;
        Until(() => ActiveScene == untilScene);
    }

    /// <summary>From a first start in the password mode, through the gate with this password.</summary>
    static void PassGate(string password)
    {
        // Used only for a first start, where the specs screen comes before the password scene; A4
        // shows a second start reaching PasswordScene without a Continue click.
        LaunchPassword("RecommendedSpecs");
        Click("ContinueButton");
        Until(() => ActiveScene == "PasswordScene");
        Type("PasswordInput", password);
        Click("EnterButton");
        Until(() => ActiveScene == "UserDetailsScene");
    }

    /// <summary>Types as a visitor does: select, type, leave the field.</summary>
    static void Enter(string name, string text)
    {
        var field = Find(name).GetComponent<TMP_InputField>();
        field.Select();
        field.text = text;
        // Clearing the selection ends the edit. A3 shows the difference from Type: after Enter,
        // 'Jo-Ann!' reads back as 'Jo-Ann' and 'Lim Wei' as 'Lim', while Type alone leaves
        // 'Example ' with its trailing space.
        EventSystem.current.SetSelectedGameObject(null);
    }

    /// <summary>Runs a call with success and error callbacks and waits for its success.</summary>
    static void Await(Action<Action, Action<Exception>> call)
    {
        bool done = false;
        Exception error = null;
        call(() => done = true, e => error = e);
        // Stops on whichever callback fires first. The null check then fails the test with the
        // reported exception; a call that fires neither keeps waiting here.
        Until(() => done || error != null);
        Assert.Null(error);
    }

    /// <summary>Runs the steps, with the services down (every request failing) from when they call goDown, and up again after.</summary>
    static void WithServicesDown(Action<Action> steps)
    {
        // Read once before the steps and restored in finally, so a test that fails partway still
        // leaves the next test on the working backend. If the variable is unset, backend is null
        // and goDown sets the URL to just '/down'.
        string backend = Environment.GetEnvironmentVariable(BackendServer.UrlVariable);
        try
        {
            // The steps decide when to call goDown, so startup can succeed first and only later
            // requests go to the '/down' path of the same backend.
            steps(() => Environment.SetEnvironmentVariable(BackendServer.UrlVariable, backend + "/down"));
        }
        finally
        {
            Environment.SetEnvironmentVariable(BackendServer.UrlVariable, backend);
        }
    }

    static string ReadJson(string path)
    {
        string idToken = null, json = null;
        // An id token is fetched first because the database read needs it; both callbacks rethrow
        // a reported failure.
        Tokens.GetIdToken(t => idToken = t, e => throw e);
        Until(() => idToken != null);
        DatabaseAPI.GetJSON(path, idToken, j => json = j, e => throw e);
        // Returns the raw JSON text. A string value comes back quoted, as "\"Alumni\"" in A6, and
        // a missing node comes back as "null", as in A6 and A7.
        Until(() => json != null);
        return json;
    }

    // A1
    [Fact]
    public void FirstLaunchShowsTheRecommendedSpecsThenSignIn()
    {
        Launch("RecommendedSpecs");
        // By the time RecommendedSpecs shows, remote config and the avatar name list have both
        // loaded.
        Assert.Equal("https://venue.example/terms", Unity.RemoteConfig.ConfigManager.appConfig.GetString("termsURL"));
        Assert.Contains(Scenes.AvatarNames[0], AppManager.avatarNames);
        Click("ContinueButton");
        Engine.Steps(2);
        Assert.Equal("SignInScene", ActiveScene);

        // Only the first start shows the specs screen; after Restart, launch goes straight to
        // SignInScene with a sign-in prompt.
        Restart();
        Launch("SignInScene");
        Assert.Equal("Please sign in", Toast);
    }

    [Fact]
    public void LaunchTriesRemoteConfigAgainThenSaysTheConnectionFailed()
    {
        WithServicesDown(goDown =>
        {
            // goDown is hooked to the online check finishing, so the connectivity check passes and
            // only the requests made after it fail. The test checks only the final progress text.
            OnlineCheck.Instance.OnOnlineCheckComplete += (online, reachability) => goDown();
            SceneManager.LoadScene(Scenes.Launch);
            Engine.Step();
            Until(() => Find("LaunchCanvas").GetComponent<LaunchSceneHelper>().progressText.text == "Connection failed. Please try again.");
        });
    }

    [Fact]
    public void QuotedLineBreaksStayInOneRowWithWindowsLineEndings()
    {
        // The quoted field holds a CRLF yet stays one value, and its line break reads back as a
        // lone \n. The header row is not in the result, so three lines of input give two data
        // rows.
        var rows = CSVParser.ParseCSV("name,note\r\nAva,\"first line\r\nsecond line\"\r\nBen,plain");
        Assert.Equal(2, rows.Count);
        Assert.Equal(new[] { "Ava", "first line\nsecond line" }, rows[0]);
        Assert.Equal(new[] { "Ben", "plain" }, rows[1]);
    }

    // A2
    [Fact]
    public void KnownKeyReachesStaging()
    {
        // MEMBER-KEY-1 is the non-admin account Alex; A5 shows its user id is member001.
        SignIn("MEMBER-KEY-1");
        Assert.Equal("Welcome back!", Toast);
        Assert.Equal("Alex", Users.GetFirstName());
        Assert.False(Users.isUserAdmin());
        // A refresh token is stored after a key sign-in, which is what lets A5 sign in again
        // without a key.
        Assert.NotEqual("", ObscuredPrefs.GetString("RefreshToken"));
    }

    /// <summary>
    /// The padded NEW-KEY-1 behaves like the bare key, so surrounding spaces are trimmed. A key of
    /// spaces only gets its own message rather than the invalid-key one.
    /// </summary>
    [Theory]
    [InlineData("NEW-KEY-1", "UserDetailsScene", "Welcome!")]
    [InlineData("  NEW-KEY-1  ", "UserDetailsScene", "Welcome!")]
    [InlineData("BLOCKED-KEY-1", "SignInScene", "1: This account was blocked. Contact us if you believe this is a mistake.")]
    [InlineData("NO-SUCH-KEY", "SignInScene", "The invitation key is not valid.")]
    [InlineData("   ", "SignInScene", "Enter a valid invitation key")]
    public void OtherKeysAreTurnedAwayOrSentToProfileSetup(string key, string scene, string toast)
    {
        ToSignIn();
        Type("KeyInput", key);
        Click("SignInButton");
        Until(() => Toast == toast);
        // After the toast, one more second lets any scene change finish. In every case the loading
        // overlay is gone and no refresh token is held, even for the new key sent on to profile
        // setup.
        Engine.Run(1);
        Assert.Equal(scene, ActiveScene);
        Assert.Null(GameObject.Find("LoadingCanvas"));
        Assert.Equal("", Tokens.refreshToken);
    }

    [Fact]
    public void FailedIpLookupEndsTheSignInWithItsError()
    {
        ToSignIn();
        WithServicesDown(goDown =>
        {
            // The sign-in scene is reached with services up, and requests fail only from here.
            // Waiting for the loading overlay to close inside the block keeps the URL broken until
            // the sign-in has ended.
            goDown();
            Type("KeyInput", "MEMBER-KEY-1");
            Click("SignInButton");
            Until(() => GameObject.Find("LoadingCanvas") == null);
        });
        // The toast carries the 404 status of the failed request, and the app stays on the sign-in
        // scene.
        Assert.Contains("404", Toast);
        Assert.Equal("SignInScene", ActiveScene);
    }

    // A3
    [Fact]
    public void NewKeyCreatesTheAccountFromProfileSetup()
    {
        SignIn("NEW-KEY-1", "UserDetailsScene");

        Click("CreateAccountButton");
        // Create with empty names is refused with a toast.
        Assert.Equal("Enter a first and last name", Toast);

        Enter("FirstNameInput", "Jo-Ann!");
        Enter("LastNameInput", "Lim Wei");
        Assert.Equal("Jo-Ann", Find("FirstNameInput").GetComponent<TMP_InputField>().text);
        Assert.Equal("Lim", Find("LastNameInput").GetComponent<TMP_InputField>().text);
        Type("OrgInput", "Example ");
        Assert.Equal("Example ", Find("OrgInput").GetComponent<TMP_InputField>().text);
        Enter("OrgInput", "Example School");
        // Category index 2 is saved as 'Staff'. The nickname below joins the filtered first and
        // last names with a space.
        Find("CategoryDropdown").GetComponent<TMP_Dropdown>().value = 2;
        Click("CreateAccountButton");
        Until(() => ActiveScene == "StagingScene");

        Assert.Equal("Jo-Ann Lim", Users.GetNickName());
        Assert.Equal("Example School", Users.GetOrg());
        Assert.Equal("Staff", Users.GetUserCategory());
        Assert.Equal("visitor", Users.GetUserType());
    }

    // A4
    [Fact]
    public void PasswordGateLeadsThroughNamesToStaging()
    {
        LaunchPassword("RecommendedSpecs");
        Click("ContinueButton");
        Until(() => ActiveScene == "PasswordScene");
        Type("PasswordInput", "guess");
        Click("EnterButton");
        // One wrong password leaves 2 tries, so the gate allows three attempts in all.
        Until(() => Toast == "Please enter a valid password. 2 tries left.");
        Type("PasswordInput", "visitor-pass");
        Click("EnterButton");
        Until(() => ActiveScene == "UserDetailsScene");
        Assert.Equal("", Unity.RemoteConfig.ConfigManager.appConfig.GetString("staffPW")); // the server keeps the passwords

        Type("FirstNameInput", "Kim");
        Type("LastNameInput", "Ng");
        Click("NextButton");
        Until(() => ActiveScene == "StagingScene");
        Assert.Equal("Kim Ng", Users.GetNickName());
        Assert.False(Users.isUserAdmin());

        // On the next start the password field is prefilled with the password that worked.
        Restart();
        LaunchPassword("PasswordScene");
        Assert.Equal("visitor-pass", Find("PasswordInput").GetComponent<TMP_InputField>().text);
    }

    [Theory]
    [InlineData(false, "ADMIN-KEY-1")]
    [InlineData(true, "staff-pass")]
    public void AdminCheckInBothAuthModes(bool passwordMode, string credential)
    {
        if (passwordMode)
        {
            PassGate(credential);
        }
        else
        {
            SignIn(credential);
        }
        // Admin rights come from either path: the admin invitation key or the staff password.
        Assert.True(Users.isUserAdmin());
    }

    // A5
    [Fact]
    public void SecondStartSignsInFromTheStoredRefreshToken()
    {
        SignIn("MEMBER-KEY-1");
        Restart();
        // No key is typed: the launch signs in from the refresh token the first run stored and
        // lands on StagingScene.
        Launch("StagingScene");
        Assert.Equal("Welcome back!", Toast);
        Assert.Equal("member001", Tokens.userId);
    }

    [Fact]
    public void IdTokenIsCachedUntilTenMinutesBeforeItExpires()
    {
        SignIn("MEMBER-KEY-1");
        string first = null, second = null, third = null;
        Tokens.GetIdToken(t => first = t, e => throw e);
        // Just after sign-in the token is served from the cache, since the callback has already
        // run when GetIdToken returns.
        Assert.NotNull(first); // from the cache, at once
        Time.timeScale = 100;
        // The token lives 3600 s and is cached until 600 s before it expires, a limit of 3000 s.
        // At 2990 s the same token is returned; after 20 more (3010 s) a new one is fetched.
        Engine.Run(2990); // the token lives 3600 s
        Tokens.GetIdToken(t => second = t, e => throw e);
        Assert.Equal(first, second);
        Engine.Run(20);
        Tokens.GetIdToken(t => third = t, e => throw e);
        // Null right after the call shows the token is now being fetched instead of served from
        // the cache.
        Assert.Null(third); // exchanged again
        Until(() => third != null);
        Assert.NotEqual(first, third);
    }

    // A6
    [Fact]
    public void ProfileOverlayShowsTheProfileChangesCategoryAndSignsOut()
    {
        SignIn("ADMIN-KEY-1");
        Click("ProfileButton");
        Engine.Step();
        // ADMIN-KEY-1 is Sam Lee of Example University, and the panel title marks the account as
        // admin.
        Assert.Equal("Profile (admin)", Find("PanelTitle").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("Sam Lee", Find("NameText").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("Example University", Find("OrgText").GetComponent<TextMeshProUGUI>().text);

        Find("ProfileCategoryDropdown").GetComponent<TMP_Dropdown>().value = 1;
        Until(() => Toast == "Category changed!");
        // Dropdown index 1 is saved as 'Alumni' under the user's changeableInfo cat node.
        Assert.Equal("\"Alumni\"", ReadJson("users/admin001/privateInfo/changeableInfo/cat"));

        Click("SignOutButton");
        Until(() => Toast == "Signing out and closing the app.");
        // Sign-out deletes the stored refresh token key outright rather than blanking it, then the
        // app asks to quit.
        Assert.False(ObscuredPrefs.HasKey("RefreshToken"));
        Until(() => Engine.quitRequested, 4);
    }

    [Fact]
    public void SignOutWithAnUnknownKeyKeepsTheSession()
    {
        SignIn("MEMBER-KEY-1");
        Exception error = null;
        Tokens.SignOut("NO-SUCH-KEY", () => { }, e => error = e);
        Until(() => error != null);
        // Sign-out takes a key; an unknown one reports this message and leaves the refresh token
        // in place.
        Assert.Equal("The key inputted doesn't exist", error.Message);
        Assert.NotEqual("", Tokens.refreshToken);
    }

    [Fact]
    public void DeleteAccountNeedsTheAccountsKey()
    {
        SignIn("MEMBER-KEY-1");
        Click("ProfileButton");
        Click("DeleteAccountButton");
        // Opening the delete confirmation hides the sign-out button.
        Assert.Null(GameObject.Find("SignOutButton"));

        Type("KeyToDeleteInput", "ADMIN-KEY-1");
        Click("ConfirmDeleteButton");
        Until(() => Toast == "ConfirmDelete Error: The key inputted is incorrect.");
        // Another account's key is refused, and the deleteAccount node stays unset.
        Assert.Equal("null", ReadJson("users/member001/privateInfo/changeableInfo/deleteAccount"));

        // The surrounding spaces are trimmed, so the account's own key is accepted. Deletion then
        // sets deleteAccount to true, removes the stored token and quits.
        Type("KeyToDeleteInput", " MEMBER-KEY-1 ");
        Click("ConfirmDeleteButton");
        Until(() => Toast == "Account deleted. Closing the app.");
        Assert.Equal("true", ReadJson("users/member001/privateInfo/changeableInfo/deleteAccount"));
        Assert.False(ObscuredPrefs.HasKey("RefreshToken"));
        Until(() => Engine.quitRequested, 4);
    }

    // A7
    [Fact]
    public void UserDataCallsAreSavedAndReadBack()
    {
        SignIn("MEMBER-KEY-1");
        // Each change is awaited before the next, so the saves happen in order. Adding and then
        // removing 'card' and 'u3' checks that removal leaves the other entries.
        Await((ok, fail) => Users.ChangeNickname("Lexi", ok, fail));
        Await((ok, fail) => Users.ChangeCountry("Malaysia", ok, fail));
        Await((ok, fail) => Users.ChangeGroupName("Group B", ok, fail));
        Await((ok, fail) => Users.AddItem("book", ok, fail));
        Await((ok, fail) => Users.AddItem("card", ok, fail));
        Await((ok, fail) => Users.RemoveItem("card", ok, fail));
        Await((ok, fail) => Users.AddBlockedID("admin001", ok, fail));
        Await((ok, fail) => Users.AddMutedID("u2", ok, fail));
        Await((ok, fail) => Users.AddMutedID("u3", ok, fail));
        Await((ok, fail) => Users.RemoveMutedID("u3", ok, fail));

        // The current info is disposed before reading it back, so the checks below use info loaded
        // by GetLocalUserInfo.
        Users.DisposeCurrentUserInfo();
        Serializables.UserInfo info = null;
        Users.GetLocalUserInfo(i => info = i, e => throw e);
        Until(() => info != null);
        var mine = info.privateInfo.changeableInfo;
        Assert.Equal("Lexi", mine.nickname);
        Assert.Equal("Malaysia", info.publicInfo.changeableInfo.country);
        Assert.Equal("Group B", info.publicInfo.changeableInfo.groupName);
        // Items and ids are stored as dictionary keys. Nickname is private, while country and
        // groupName are public.
        Assert.Equal(new[] { "book" }, mine.collectedItems.Keys);
        Assert.Equal(new[] { "admin001" }, mine.blockedUserIds.Keys);
        Assert.Equal(new[] { "u2" }, mine.mutedUserIds.Keys);

        Await((ok, fail) => Users.RemoveAllBlockedIDs(ok, fail));
        // The assert uses the same object read earlier, so RemoveAllBlockedIDs clears the loaded
        // copy in place as well as the database node.
        Assert.Empty(mine.blockedUserIds);
        Assert.Equal("null", ReadJson("users/member001/privateInfo/changeableInfo/blockedUserIds"));

        Serializables.PublicUserInfo other = null;
        // Public info can be read for another user, here admin001.
        Users.GetRemoteUserPublicInfo("admin001", i => other = i, e => throw e);
        Until(() => other != null);
        Assert.Equal("Staff", other.changeableInfo.groupName);
    }

    // A8
    [Fact]
    public void ContactTermsAndWebsiteLinks()
    {
        ToSignIn();
        Click("ContactUsButton");
        Assert.Equal("info@contact.example", GUIUtility.systemCopyBuffer);
        Assert.Equal("Email address copied to clipboard", Toast);
        Click("TermsButton");
        Click("WebsiteButton");
        // openedURLs records all three links in click order: a mail link with a subject from the
        // contact button, then terms, then website.
        Assert.Equal(new[] { "mailto:info@contact.example?subject=Hello", "https://venue.example/terms", "https://venue.example/about" },
            Application.openedURLs);

        // The clipboard is cleared before restarting, so the later check proves the password
        // scene's own contact button copies the address.
        GUIUtility.systemCopyBuffer = "";
        Restart();
        LaunchPassword("RecommendedSpecs");
        Click("ContinueButton");
        Until(() => ActiveScene == "PasswordScene");
        Click("ContactUsButton");
        Assert.Equal("info@contact.example", GUIUtility.systemCopyBuffer);
    }

    // A9
    [Fact]
    public void StagingGreetsByFirstNameAndTimeOfDay()
    {
        SignIn("MEMBER-KEY-1");
        int hour = DateTime.Now.Hour;
        // Before 12 is morning, 12 to 16 is afternoon, and 17 on is evening; for example, hour 16
        // expects "'Afternoon, Alex".
        string greeting = hour < 12 ? "Good morning, " : hour < 17 ? "'Afternoon, " : "Good evening, ";
        Assert.Equal(greeting + "Alex", Find("Greeting").GetComponent<TextMeshProUGUI>().text);
    }

    // A10
    [Fact]
    public void NewerVersionShowsTheUpdatePrompt()
    {
        // A remote version one above the app's own, with forced updates, stops launch at the
        // update prompt with no exit button.
        BackendServer.SetRemoteConfig("appVersionNum", UpdateAvailableHelper.thisAppVersionNum + 1);
        BackendServer.SetRemoteConfig("forceUpdates", true);
        SceneManager.LoadScene(Scenes.Launch);
        Until(() => GameObject.Find("UpdateContent") != null);
        Assert.Equal("Please update the app.", Find("LaunchCanvas").GetComponent<LaunchSceneHelper>().progressText.text);
        Assert.Null(GameObject.Find("ExitButton"));

        // Shift and Alt held while V is tapped show the app's version number in a toast.
        UnityEngine.Input.Press(KeyCode.LeftShift);
        UnityEngine.Input.Press(KeyCode.LeftAlt);
        UnityEngine.Input.Tap(KeyCode.V);
        Engine.Step();
        Assert.Equal("Version: " + UpdateAvailableHelper.thisAppVersionNum, Toast);

        Click("DownloadButton");
        Assert.Equal(new[] { "https://www.google.com/" }, Application.openedURLs);
        // After the download link opens, the app asks to quit while still on the launch scene.
        Until(() => Engine.quitRequested, 4);
        Assert.Equal(Scenes.Launch, ActiveScene);
    }
}
