// Jobs D1-D6: posters, the full-screen PDF, the presentation screen, videos, sound, day and night.
using System.IO;
using System.Linq;
using System.Text;
using CodeStage.AntiCheat.Storage;
using Crosstales.FB;
using Managers;
using Paroxe.PdfRenderer.Examples;
using Photon.Pun;
using Photon.Realtime;
using Serializables;
using UnityEngine;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Drives the venue's shared content through its user interface and checks both what the visitor
/// sees and what reaches the room and the backend: posters, the full-screen PDF viewer, the
/// presenter's screen, YouTube screens, music, and day and night. Each test enters the venue
/// through the harness, either as a member or, with the admin key, as an admin, and uses Until to
/// wait for loads that finish on later frames. Shared state is checked in two places: the Photon
/// room's custom properties, read through RoomProps, and the RPCs this client sent, recorded in
/// PhotonServer.sent. Other people are simulated by adding players and rooms on PhotonServer and
/// sending RPCs or property changes in their name.
/// </summary>
public class ContentTests : VenueTest
{
    /// <summary>
    /// WelcomePdf is the three-page PDF that the backend serves from
    /// files/files.example/docs/welcome.pdf in the test output folder, so the page counts of 3 and
    /// the byte comparison in the save test depend on that file.
    /// </summary>
    const string WelcomePdf = "https://files.example/docs/welcome.pdf", Video = "https://youtu.be/VIDEOID";

    /// <summary>
    /// Looks up the child named "Poster" plus the number under the poster container, so Poster(3)
    /// is the child "Poster3"; a missing child fails with a null reference rather than the
    /// harness's named error.
    /// </summary>
    static NetworkedPDFPosterScript Poster(int n) =>
        NetworkedPosterHelper.instance.posterContainer.Find("Poster" + n).GetComponent<NetworkedPDFPosterScript>();

    /// <summary>
    /// These shortcuts read the singletons again on every use, so after a scene load they refer to
    /// the new instances and not to stale ones.
    /// </summary>
    static PDFDocumentRenderToTextureExample MainScreen => PDFScreenHelper.instance.mainScreen;
    static YoutubePlayer ScreenPlayer => YouTubeScreenHelper.instance.myYouTubePlayerScript;
    static Hashtable RoomProps => PhotonNetwork.CurrentRoom.CustomProperties;
    static Collider Me => PlayerAnimationManager.instance.GetComponent<Collider>();

    /// <summary>Waits for the last poster's data and the first poster's image, then a frame for the posters' menus.</summary>
    static void PostersLoaded()
    {
        // Poster 4's data and poster 1's sprite are the checks used here to tell that the posters
        // have been filled in; the other posters are not waited on.
        Until(() => Poster(4).myPosterData != null && Poster(1).sR.sprite != null);
        // One more frame lets each poster switch its buttons and image objects to match the loaded
        // data before a test inspects them.
        Engine.Step();
    }

    /// <summary>The venue's room is already open, with a remote master client and these room properties.</summary>
    static Player JoinLateTo(Hashtable props)
    {
        // The room exists with one player before the local client arrives, so that player is
        // already there when the local client joins, and this client enters as a late joiner.
        var room = PhotonServer.AddRoom("MainCourtDemo 1", 1, scene: Scenes.Venue);
        // The properties are copied into the room before EnterVenue, so the client finds them
        // already set when it joins instead of receiving them as a change.
        foreach (var key in props.Keys) room.CustomProperties[key] = props[key];
        EnterVenue();
        // Returns the player who was already in the room, letting callers send RPCs in that
        // player's name.
        return room.Players.Values.First(p => p != PhotonNetwork.LocalPlayer);
    }

    /// <summary>The admin takes the presenter's seat, types a URL into the content picker and presses Go.</summary>
    static void PresentAndPick(string url)
    {
        EnterVenue("ADMIN-KEY-1");
        Click("PresentButton");
        // The edit button is pressed only once the client has taken the presenter's seat, because
        // the content picker belongs to the presenter.
        Until(() => ScreenControlsHelper.instance.iAmPresenter);
        Click("EditContentButton");
        Type("ContentURLInput", url);
        Click("ContentGoButton");
        // Half a second lets the picker check the URL, so callers can then either wait for the
        // confirm button or read the toast it raised.
        Engine.Run(0.5f);
    }

    [Fact]
    public void PostersShowTheirImagePdfAndLinkAndFollowOthersEdits()
    {
        EnterVenue();
        PostersLoaded();
        // Poster 1's sprite is expected to be 16 pixels wide, the width of the image the backend
        // serves for it, which shows the downloaded image and not a placeholder is in use.
        Assert.Equal(16, Poster(1).sR.sprite.texture.width);
        Assert.True(Poster(1).posterImageGO.activeSelf && !Poster(1).defaultSprite.activeSelf);
        Assert.True(Poster(2).PDFButton.activeSelf && !Poster(2).linkButton.activeSelf && !Poster(2).editButton.activeSelf);
        Click("Poster3LinkButton");
        Assert.Equal("https://venue.example/about", Application.openedURLs.Last());
        // Poster 4 is marked hidden in the seed data, so a member does not see it at all; the
        // admin test below shows the same poster in translucent form.
        Assert.False(Poster(4).gameObject.activeSelf);

        // another admin saves poster 3 and tells the room
        FirebaseManager.instance.spaceDataManager.SetThisPosterData("poster3", new PosterData { extURL = "venue.example/news" }, () => { }, e => { });
        Engine.Run(0.5f);
        var admin = PhotonServer.AddRemotePlayer(null, "Sam");
        // The data is saved in the backend first and the RPC only names the poster, so the
        // receiving client has to download poster 3 again to pick up the new link.
        PhotonServer.Rpc(admin, NetworkedPosterHelper.instance.photonView, "UpdateThisPosterRPC", 0, "poster3");
        Until(() => Poster(3).myPosterData.extURL == "venue.example/news");
        Click("Poster3LinkButton");
        Assert.Equal("http://venue.example/news", Application.openedURLs.Last());
    }

    [Fact]
    public void AdminEditsAPosterForTheRoomAndSeesHiddenOnesTranslucent()
    {
        EnterVenue("ADMIN-KEY-1");
        PostersLoaded();
        Until(() => Poster(4).gameObject.activeSelf);
        // An admin sees hidden posters, drawn with the helper's translucent material and without a
        // PDF button or image.
        Assert.Same(NetworkedPosterHelper.instance.transMaterial, Poster(4).backPanel.material);
        Assert.False(Poster(4).PDFButton.activeSelf || Poster(4).posterImageGO.activeSelf);

        Click("Poster1EditButton");
        Assert.Equal("https://files.example/images/blank.png", NetworkedPosterHelper.instance.imageURLIF.text);
        Type("PosterLinkInput", "https://venue.example/news");
        // Toggling visibility in the edit form marks poster 1 as hidden, which is checked in the
        // saved data and in its material afterwards.
        Click("PosterVisibleToggle");
        Click("PosterEditDoneButton");
        Until(() => PhotonServer.sent.Any(r => r.method == "UpdateThisPosterRPC"));
        // The RPC that tells the room about the edit carries only the poster's key, "poster1".
        Assert.Equal(new object[] { "poster1" }, PhotonServer.sent.Last().args);
        PosterData saved = null;
        // Reading the record back from the backend confirms that the edit was saved there, and not
        // only shown on this client.
        FirebaseManager.instance.spaceDataManager.DownloadThisPosterData("poster1", p => saved = p, e => { });
        Until(() => saved != null);
        Assert.True(saved.hidden);
        Assert.Equal("https://venue.example/news", saved.extURL);
        Until(() => Poster(1).backPanel.material == NetworkedPosterHelper.instance.transMaterial);
    }

    [Fact]
    public void ShowPosterPreferencesAreReadAndWritten()
    {
        EnterVenue("ADMIN-KEY-1");
        PostersLoaded();
        var prefs = Find("PosterSettings").GetComponent<PosterShowHideHelper>();
        // The show-posters toggle starts on once the stored setting has been read.
        Until(() => prefs.showPosterToggle.isOn);

        Click("ShowHiddenPostersToggle");
        // The show-hidden choice is stored locally in ObscuredPrefs, and turning it off hides
        // poster 4 for the admin again.
        Assert.False(ObscuredPrefs.GetBool("showHiddenPosters", true));
        Assert.False(Poster(4).gameObject.activeSelf);

        Click("ShowPostersToggle");
        Until(() => PhotonServer.sent.Any(r => r.method == "PosterShowHideChangeRPC"));
        // Turning the show-posters toggle off sends an RPC to the room, hides the whole poster
        // container and stores the false setting in the backend, as the next lines check.
        Until(() => !NetworkedPosterHelper.instance.posterContainer.gameObject.activeSelf);
        bool? shown = null;
        FirebaseManager.instance.spaceDataManager.GetPostersShown(s => shown = s, e => { });
        Until(() => shown != null);
        Assert.False(shown);
    }

    [Fact]
    public void FullscreenPdfOpensFitsAndSaves()
    {
        EnterVenue();
        PostersLoaded();
        Click("Poster2PDFButton");
        var viewer = FullscreenPDFHelperScript.instance.m_Viewer;
        Until(() => viewer.Document != null);
        Assert.Equal(3, viewer.Document.GetPageCount());
        // While the viewer is open the app counts the visitor as typing and the mouse as busy;
        // closing the viewer clears mouseBusy again.
        Assert.True(AppManager.isTyping && AppManager.mouseBusy);

        Click("FitPDFButton");
        Assert.Equal(Paroxe.PdfRenderer.PDFViewer.PageFittingType.WholePage, viewer.PageFitting);
        string path = Path.Combine(Application.persistentDataPath, "saved.pdf");
        FileBrowser.SavePath = path;
        Click("SavePDFButton");
        Assert.Equal("Saved PDF!", Toast);
        // The saved file must be identical to the welcome PDF in the output folder, byte for byte.
        Assert.Equal(File.ReadAllBytes(Path.Combine(System.AppContext.BaseDirectory, "files/files.example/docs/welcome.pdf")), File.ReadAllBytes(path));
        FileBrowser.SavePath = "";
        Click("SavePDFButton");
        Assert.Equal("Save cancelled", Toast);

        Click("ClosePDFButton");
        Engine.Step();
        Assert.False(FullscreenPDFHelperScript.instance.pdfCanvas.activeSelf || AppManager.mouseBusy);

        // a PDF that fails to load closes the viewer again
        FullscreenPDFHelperScript.instance.ShowThisPDFURL("https://files.example/docs/missing.pdf");
        // The missing PDF is not in the files the backend serves, and the viewer canvas is
        // expected to close again once loading fails.
        Until(() => !FullscreenPDFHelperScript.instance.pdfCanvas.activeSelf);
    }

    [Fact]
    public void PresenterLoadsAPdfAndPagesThroughItForTheRoom()
    {
        PresentAndPick(WelcomePdf);
        Until(() => WebPDFHelper.instance.confirmButton.activeSelf);
        Click("ContentConfirmButton");
        // pageCount comes from the three-page welcome PDF, and confirming sets the room's pdfURL
        // one frame later.
        Assert.Equal(3, MainScreen.pageCount);
        Engine.Step();
        Assert.Equal(WelcomePdf, RoomProps["pdfURL"]);

        // Pages count from 0: from page 0, Next gives 1 and then 2, and a third press stays at 2
        // because the PDF has no page 3, so the room's pdf property stops at 2.
        foreach (int expected in new[] { 1, 2, 2 })
        {
            Click("NextSlideButton");
            Engine.Steps(2);
            Assert.Equal(expected, RoomProps["pdf"]);
        }
        Assert.Equal(2, MainScreen.currentPage);

        // the full-screen view: a double click on the screen, arrows page, Esc goes back
        for (int i = 0; i < 2; i++) MainScreen.gameObject.SendMessage("OnMouseUp");
        Assert.True(ScreenCamHelper.instance.isShown);
        Assert.Equal(ScreenCamHelper.instance.presenterText, ScreenCamHelper.instance.helpText.text);
        // The left arrow goes back from page 2 to 1 and then 0, and a third press stays at 0, the
        // first page.
        foreach (int expected in new[] { 1, 0, 0 })
        {
            Input.Tap(KeyCode.LeftArrow);
            Engine.Steps(3);
            Assert.Equal(expected, RoomProps["pdf"]);
        }
        Input.Tap(KeyCode.Escape);
        Engine.Step();
        Assert.False(ScreenCamHelper.instance.isShown);
    }

    [Fact]
    public void LateJoinerGetsTheRoomsPdfPageAndSky()
    {
        // Page 7 is past the end of the three-page PDF, so the screen shows the last page, index
        // 2; skyIndex 2 selects the third skybox.
        JoinLateTo(new Hashtable { { "pdfURL", WelcomePdf }, { "pdf", 7 }, { "skyIndex", 2 } });
        Until(() => MainScreen.pageCount == 3);
        Assert.Equal(2, MainScreen.currentPage);
        Assert.Same(SkyboxSwitcher.instance.skyboxes[2], RenderSettings.skybox);

        PhotonNetwork.CurrentRoom.SetCustomProperties(new Hashtable { { "pdf", 1 } });
        Until(() => MainScreen.currentPage == 1);
        // This client joined without taking the presenter's seat, and after its own ShowNextSlide
        // the room's page is still expected to be 1.
        PDFScreenHelper.instance.ShowNextSlide();
        Engine.Steps(2);
        Assert.Equal(1, RoomProps["pdf"]);
    }

    [Fact]
    public void EachNewPdfLinkIsDownloadedInFull()
    {
        EnterVenue();
        var room = PhotonNetwork.CurrentRoom;
        room.SetCustomProperties(new Hashtable { { "pdfURL", WelcomePdf } });
        // Time is taken when the first link is set, so the third link can be sent just before a
        // minute has passed since then.
        float linked = Time.realtimeSinceStartup;
        Engine.Step();

        // the link changes while the first download runs: the second one loads, and nothing fails
        int logged = Engine.output.Count;
        // The second link is set one frame after the first, while that download is still running;
        // the page change to 1 shows that the newer PDF loaded.
        room.SetCustomProperties(new Hashtable { { "pdfURL", WelcomePdf + "?v=2" }, { "pdf", 1 } });
        Until(() => MainScreen.currentPage == 1);
        Assert.DoesNotContain(Engine.output.Skip(logged), line => line.Contains("Exception"));

        // another link as the first link's minute ends: its download isn't cut off as timed out
        Until(() => Time.realtimeSinceStartup >= linked + 59.99f, 61);
        room.SetCustomProperties(new Hashtable { { "pdfURL", WelcomePdf + "?v=3" }, { "pdf", 2 } });
        Until(() => MainScreen.currentPage == 2);
    }

    [Theory]
    [InlineData("https://drive.google.com/file/d/DRIVEID/view?usp=sharing", "pdfURL", "https://drive.google.com/uc?export=download&id=DRIVEID")]
    [InlineData("https://docs.google.com/presentation/d/SLIDESID/edit#slide=id.p", "pdfURL", "https://docs.google.com/presentation/d/SLIDESID/export/pdf")]
    [InlineData(Video, "videoURL", Video)]
    [InlineData("https://www.youtube.com/watch?v=VIDEOID", "videoURL", "https://www.youtube.com/watch?v=VIDEOID")]
    [InlineData("https://files.example/docs/big.pdf", "toast", "Please select a PDF under 7 MB in size")]
    [InlineData("https://docs.google.com/document/d/DOCID/edit", "toast", "Enter a valid URL...")]
    [InlineData("https://venue.example/page", "toast", "Enter a valid URL.")]
    public void ContentPickerTellsUrlKindsApart(string typed, string outcome, string expected)
    {
        // the link leads to a PDF that the backend serves from the test's data folder: the welcome PDF, or for
        // big.pdf a real PDF over 7 MB (padding before the cross-reference table, whose offset moves with it)
        var link = new System.Uri(outcome == "pdfURL" ? expected : typed);
        // The PDF is read as Latin-1 so that every byte becomes one character and writing it back
        // gives the same bytes.
        string pdf = File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "files/files.example/docs/welcome.pdf"), Encoding.Latin1);
        if (typed.EndsWith("big.pdf"))
        {
            // Padding of 7,400,000 x characters plus a percent sign and a newline adds 7,400,002
            // bytes, which is over 7 MB whether counted in millions or in mebibytes, and the
            // percent sign makes the padding a PDF comment line.
            string pad = "%" + new string('x', 7_400_000) + "\n";
            int xref = pdf.IndexOf("xref");
            // The number after startxref is the byte offset of the xref table, so it is raised by
            // the padding's length: with xref at offset 1,000 it becomes 7,401,002.
            pdf = pdf[..xref] + pad + pdf[xref..].Replace("startxref\n" + xref, "startxref\n" + (xref + pad.Length));
        }
        // The file is placed under files by the URL's host and path with the query left out; for
        // the Drive case that is files/drive.google.com/uc, where the converted link points.
        string served = Path.Combine(data, "files", link.Host + link.AbsolutePath);
        Directory.CreateDirectory(Path.GetDirectoryName(served));
        File.WriteAllText(served, pdf, Encoding.Latin1);

        PresentAndPick(typed);
        if (outcome == "toast")
        {
            Assert.Equal(expected, Toast);
            // A rejected URL shows its toast and the confirm button stays hidden, so nothing
            // reaches the room.
            Assert.False(WebPDFHelper.instance.confirmButton.activeSelf);
            return;
        }
        Until(() => WebPDFHelper.instance.confirmButton.activeSelf);
        Click("ContentConfirmButton");
        Engine.Steps(2);
        Assert.Equal(expected, RoomProps[outcome]);
        // isYT is true exactly when the content is a video, so PDF links set it to false.
        Assert.Equal(outcome == "videoURL", RoomProps["isYT"]);
    }

    [Fact]
    public void YouTubeScreenSharesItsPositionAndState()
    {
        PresentAndPick(Video);
        Until(() => WebPDFHelper.instance.confirmButton.activeSelf);
        Click("ContentConfirmButton");
        Until(() => ScreenPlayer.videoPlayer.isPlaying);
        Assert.Equal(Video, ScreenPlayer.youtubeUrl);
        Assert.True(Find("PauseVideoButton").activeSelf);
        Engine.Run(5);
        // After five seconds of play the shared vTime may trail the player's current time by up to
        // 2.1 seconds, but must not be ahead of it.
        Assert.InRange((float)RoomProps["vTime"], ScreenPlayer.GARRANEXGetCurrentVideoTime() - 2.1f, ScreenPlayer.GARRANEXGetCurrentVideoTime());
        Assert.Equal(true, RoomProps["vState"]);

        Click("PauseVideoButton");
        Assert.True(Find("PlayVideoButton").activeSelf);
        // Pausing sends PlayPauseRPC to the room and swaps the pause button for the play button.
        Assert.Equal("PlayPauseRPC", PhotonServer.sent.Last().method);
        Assert.False(ScreenPlayer.videoPlayer.isPlaying);
        YouTubeScreenHelper.instance.videoSlider.value = 0.5f;
        // Half way along the slider puts the player at 150 seconds, and 2.5 seconds later the
        // room's vTime is exactly 150 with vState false, because the paused player does not move
        // on.
        Assert.Equal(150, ScreenPlayer.GARRANEXGetCurrentVideoTime(), 0.1f);
        Engine.Run(2.5f);
        Assert.Equal(150f, RoomProps["vTime"]);
        Assert.Equal(false, RoomProps["vState"]);
    }

    [Fact]
    public void YouTubeScreenFollowsTheMaster()
    {
        var master = JoinLateTo(new Hashtable { { "isYT", true }, { "videoURL", Video }, { "vTime", 30f }, { "vState", true } });
        Until(() => ScreenPlayer.videoPlayer.isPlaying);
        // The room said 30 s and playing; the joiner's player is expected at about 30.1 s, and
        // later at 90.1 s for 90, so the check allows for that tenth of a second.
        Assert.Equal(30.1f, ScreenPlayer.GARRANEXGetCurrentVideoTime(), 0.2f);
        Assert.True(Find("VideoScreen").activeSelf);
        // A currentPage of -1 shows that no PDF is loaded, because the room's content is a video.
        Assert.Equal(-1, MainScreen.currentPage);

        PhotonServer.Rpc(master, YouTubeScreenHelper.instance.photonView, "PlayPauseRPC", 0, false);
        Until(() => !ScreenPlayer.videoPlayer.isPlaying);
        PhotonNetwork.CurrentRoom.SetCustomProperties(new Hashtable { { "vTime", 90f }, { "vState", false } });
        Until(() => System.Math.Abs(ScreenPlayer.GARRANEXGetCurrentVideoTime() - 90.1f) < 0.01f);
    }

    [Fact]
    public void KioskAndLoungeVideosPlayAndDuckTheMusic()
    {
        // A duration of 4 seconds for the kiosk video lets the whole video play out within the
        // test.
        YoutubePlayer.durations[Scenes.KioskVideoUrl] = 4;
        EnterVenue();
        var music = GARRANEXSoundManager.instance.backgroundAudioSource;
        // The background music must reach its normal level above 0.29 before the kiosk starts, so
        // the ducking below has something to lower.
        Until(() => music.volume > 0.29f);

        Click("KioskPlayButton");
        var kiosk = Find("Kiosk").GetComponent<YoutubePlayer>();
        Assert.True(kiosk.videoPlayer.isPlaying);
        Assert.Equal(Scenes.KioskVideoUrl, kiosk.videoPlayer.url);
        // While the kiosk plays, the music falls to almost nothing; once the video ends, the play
        // button is back and the music rises above 0.29 again.
        Until(() => music.volume < 0.001f);
        Until(() => GameObject.Find("KioskPlayButton") != null && music.volume > 0.29f);
        Assert.False(kiosk.videoPlayer.isPlaying);

        var lounge = Find("Lounge");
        Engine.Trigger("OnTriggerEnter", lounge.GetComponent<Collider>(), Me);
        // Inside the lounge zone, the lounge video's first audio track plays at 0.6; leaving the
        // zone sets it to 0.
        Assert.Equal(0.6f, lounge.GetComponent<UnityEngine.Video.VideoPlayer>().GetDirectAudioVolume(0));
        Engine.Trigger("OnTriggerExit", lounge.GetComponent<Collider>(), Me);
        Assert.Equal(0f, lounge.GetComponent<UnityEngine.Video.VideoPlayer>().GetDirectAudioVolume(0));
    }

    [Fact]
    public void MusicSwitchVolumeAndRadio()
    {
        EnterVenue();
        var sound = GARRANEXSoundManager.instance;
        Engine.Run(1.5f);
        // The music switch responds to pointer up and not to a click, so the test calls
        // OnPointerUp directly and no pointer data is needed.
        Find("MusicSwitch").GetComponent<MusicSwitchScript>().OnPointerUp(null);
        Assert.Equal("Turning music off", Toast);
        Assert.False(ObscuredPrefs.GetBool("musicOn", true));
        Until(() => sound.backgroundAudioSource.volume < 0.0001f);

        Click("PlayRadioButton");
        var radio = Find("DanceFloor").GetComponent<Crosstales.Radio.RadioPlayer>();
        Assert.True(radio.isPlayback && Find("Spectrum") != null);
        Assert.Equal("https://radio.example/stream", radio.Station.Url);
        Click("StopRadioButton");
        Engine.Run(1);
        Assert.False(radio.isPlayback);
        // Stopping the radio leaves the background music off, as the switch set it.
        Assert.True(sound.backgroundAudioSource.volume < 0.0001f);

        var slider = Find("MusicVolumeSlider").GetComponent<UnityEngine.UI.Slider>();
        slider.value = 0.1f;
        // A slider value of 0.1 gives a music volume of 0.06, so the slider is scaled by 0.6 here,
        // and a non-zero volume also clears isMuted.
        Assert.Equal(0.06f, sound.backgroundAudioSource.volume);
        Assert.False(sound.isMuted);

        // lowered to almost nothing and raised again: after push to talk the music comes back to the raised volume
        slider.value = 0.001f;
        slider.value = 0.05f;
        Input.Press(KeyCode.Space);
        Engine.Run(1);
        Input.Release(KeyCode.Space);
        Until(() => sound.backgroundAudioSource.volume > 0.049f);
    }

    [Fact]
    public void DayAndNightSwitchForTheRoom()
    {
        EnterVenue();
        Click("NightButton");
        // Night is skybox index 2, and the skyline's renderers switch to its night material.
        Until(() => RenderSettings.skybox == SkyboxSwitcher.instance.skyboxes[2]);
        var skyline = Find("Skyline").GetComponent<BostonSkylineHelper>();
        Until(() => skyline.skylineRenderers.All(r => r.material == skyline.nightMaterial));
        Assert.Equal(2, RoomProps["skyIndex"]);
        // The night button turns white when night is the current setting.
        Assert.Equal(Color.white, Find("NightButton").GetComponent<UnityEngine.UI.Image>().color);

        // someone else in the room brings the day back
        PhotonNetwork.CurrentRoom.SetCustomProperties(new Hashtable { { "skyIndex", 0 } });
        Until(() => RenderSettings.skybox == SkyboxSwitcher.instance.skyboxes[0]);
        Until(() => skyline.skylineRenderers.All(r => r.material == skyline.normalMaterial));
    }
}
