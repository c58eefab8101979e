// The venue's content (jobs D1-D6): the posters and their edit panel, the full-screen PDF viewer, the
// presentation screen with its controls and content picker, the YouTube screen, the kiosk and lounge
// videos, music and the dance-floor radio, day and night.
using System.Collections.Generic;
using Crosstales.Radio;
using Paroxe.PdfRenderer;
using Paroxe.PdfRenderer.Examples;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

public static partial class Scenes
{
    /// <summary>
    /// Address given to the kiosk's player in BuildVideos. Public, so it can be read outside this
    /// class.
    /// </summary>
    public const string KioskVideoUrl = "https://www.youtube.com/watch?v=kiosk-intro";

    /// <summary>
    /// Builds the posters first, then the full-screen PDF viewer inline, then hands env to four
    /// more builders. Each of those takes only env and shares nothing with the others through
    /// locals.
    /// </summary>
    static partial void BuildVenueContent(Transform env)
    {
        BuildPosters(env);

        // The viewer, its three buttons and the search field are all children of PDFCanvas, which
        // gets its own Canvas.
        var full = Child<FullscreenPDFHelperScript>("FullscreenPDF", env);
        full.pdfCanvas = Obj("PDFCanvas", full.transform, false);
        full.pdfCanvas.AddComponent<Canvas>();
        full.m_Viewer = Child<PDFViewer>("PDFViewer", full.pdfCanvas.transform);
        Button("ClosePDFButton", full.pdfCanvas.transform, full.HidePDFViewer);
        Button("FitPDFButton", full.pdfCanvas.transform, full.ZoomToFit);
        Button("SavePDFButton", full.pdfCanvas.transform, full.SaveCurrentPDFToDesktop);
        var search = Input("PDFSearchInput", full.pdfCanvas.transform);
        // onSelect and onDeselect pass the field's text, which is dropped. The helper is only told
        // that focus arrived or left.
        search.onSelect.AddListener(_ => full.OnSearchIFSelect());
        search.onDeselect.AddListener(_ => full.OnSearchIFDeselect());

        BuildScreen(env);
        BuildVideos(env);
        BuildSound(env);
        BuildSky(env);
    }

    /// <summary>
    /// All posters share one PhotonView and one NetworkedPosterHelper on the Posters object. The
    /// helper also owns the shared materials, the edit panel and the admin settings.
    /// </summary>
    static void BuildPosters(Transform env)
    {
        var posters = Obj("Posters", env);
        posters.AddComponent<PhotonView>();
        var helper = posters.AddComponent<NetworkedPosterHelper>();
        // White at 30% alpha.
        helper.transMaterial = new Material { name = "Translucent", color = new Color(1, 1, 1, 0.3f) };
        helper.standMat = new Material { name = "Stand" };
        helper.whiteMat = new Material { name = "White" };
        helper.posterContainer = Obj("PosterContainer", posters.transform).transform;
        // Four posters, numbered 1 to 4. Each is put under the helper's container, so the
        // container must be set before the loop.
        for (int i = 1; i <= 4; i++) Poster(i, helper);

        // The chained assignment stores the canvas in the helper and keeps it in a local for the
        // children below.
        var edit = helper.posterEditCanvas = Obj("PosterEditCanvas", posters.transform);
        edit.AddComponent<Canvas>();
        helper.editPanelTitle = Label("PosterEditTitle", edit.transform);
        helper.posterVisibleToggle = Child<Toggle>("PosterVisibleToggle", edit.transform);
        helper.imageURLIF = Input("PosterImageURLInput", edit.transform);
        helper.pdfURLIF = Input("PosterPDFURLInput", edit.transform);
        helper.externalURLIF = Input("PosterLinkInput", edit.transform);
        Button("PosterEditDoneButton", edit.transform, helper.PosterEditDone);
        Button("PosterEditCloseButton", edit.transform, () => edit.SetActive(false));

        var settings = Obj("PosterSettings", posters.transform);
        // The settings object carries OnlyForAdmin next to the show and hide helper.
        settings.AddComponent<OnlyForAdmin>();
        var showHide = settings.AddComponent<PosterShowHideHelper>();
        showHide.showPosterToggle = Child<Toggle>("ShowPostersToggle", settings.transform);
        showHide.showHiddenToggle = Child<Toggle>("ShowHiddenPostersToggle", settings.transform);
        // Each toggle passes its new bool straight to the matching handler.
        showHide.showPosterToggle.onValueChanged.AddListener(showHide.OnShowPosterToggled);
        showHide.showHiddenToggle.onValueChanged.AddListener(showHide.OnShowHiddenToggled);
    }

    /// <summary>
    /// Builds one poster under the helper's container and wires it both ways, to the helper's
    /// materials and to its own click-nav object.
    /// </summary>
    static void Poster(int num, NetworkedPosterHelper helper)
    {
        var go = Obj("Poster" + num, helper.posterContainer);
        // X is num times 5 minus 12, so posters 1 to 4 stand at x -7, -2, 3 and 8, all at z 30.
        go.transform.position = new Vector3(num * 5 - 12, 0, 30);
        go.AddComponent<BoxCollider>().isTrigger = true;
        var poster = go.AddComponent<NetworkedPDFPosterScript>();
        poster.posterNum = num;
        // The ID is "poster" plus the number, for example poster3.
        poster.posterID = "poster" + num;
        poster.posterNumberText = Child<TextMeshPro>("Number", go.transform);
        poster.posterImageGO = Obj("Image", go.transform, false);
        // sR and thisSpriteRenderer both point to the same renderer, on the image child.
        poster.sR = poster.thisSpriteRenderer = poster.posterImageGO.AddComponent<SpriteRenderer>();
        poster.refSpriteXScale = poster.refSpriteYScale = 1;
        poster.defaultSprite = Obj("DefaultImage", go.transform);
        poster.loadingText = Child<TextMeshPro>("Loading", go.transform).gameObject;
        // Button names carry the poster number, for example Poster2PDFButton. GameObject.Find,
        // used by the click command, returns the first match for a name, so the names must be
        // unique.
        poster.PDFButton = Button($"Poster{num}PDFButton", go.transform, poster.ShowPDFClicked).gameObject;
        poster.linkButton = Button($"Poster{num}LinkButton", go.transform, poster.ExternalLinkClicked).gameObject;
        poster.editButton = Button($"Poster{num}EditButton", go.transform, poster.EditPDFPosterClicked).gameObject;
        poster.backPanel = Child<MeshRenderer>("BackPanel", go.transform);
        poster.posterNumBack = Child<MeshRenderer>("NumberBack", go.transform);
        poster.stand = Child<MeshRenderer>("Stand", go.transform);
        poster.standBase = Child<MeshRenderer>("StandBase", go.transform);
        // All four posters share the helper's white and stand materials, not copies.
        poster.backPanel.material = poster.posterNumBack.material = helper.whiteMat;
        poster.stand.material = poster.standBase.material = helper.standMat;
        // The closer-look collider starts disabled and is listed in CollidersToToggle.
        var closer = Child<BoxCollider>("CloserLook", go.transform);
        closer.enabled = false;
        poster.CollidersToToggle.Add(closer);
        // The poster and its click-nav object point at each other. The nav's spot is three units
        // behind the poster's front, in local negative Z.
        var nav = Child<PosterClickNavObject>("ClickNav", go.transform);
        nav.myPosterScript = poster;
        nav.mySpawnObj = Obj("Spot", go.transform).transform;
        nav.mySpawnObj.localPosition = new Vector3(0, 0, -3);
        poster.myClickNav = nav;
    }

    /// <summary>
    /// The presentation controls come last because their buttons call into the pdf, web and yt
    /// helpers created before them in this method.
    /// </summary>
    static void BuildScreen(Transform env)
    {
        var screen = Obj("PresentationScreen", env);
        var pdf = screen.AddComponent<PDFScreenHelper>();
        // The main and small screens use the same render-to-texture script. Only the main one gets
        // a collider and the screen-camera helper.
        pdf.mainScreen = Child<PDFDocumentRenderToTextureExample>("MainScreen", screen.transform);
        pdf.smallScreen = Child<PDFDocumentRenderToTextureExample>("SmallScreen", screen.transform);
        pdf.mainScreen.gameObject.AddComponent<BoxCollider>();
        var cam = pdf.mainScreen.gameObject.AddComponent<ScreenCamHelper>();
        cam.screenCamObj = Obj("ScreenCam", screen.transform, false);
        cam.screenCamera = cam.screenCamObj.AddComponent<Camera>();
        cam.screenCamCanvasObj = Obj("ScreenCamCanvas", screen.transform, false);
        cam.helpText = Label("ScreenCamHelp", cam.screenCamCanvasObj.transform);
        // Two help lines, one for anyone using the screen camera and one for the presenter.
        cam.generalText = "Scroll to zoom. Esc to go back.";
        cam.presenterText = "Arrow keys change the page. Esc to go back.";

        var video = Obj("YouTubeScreen", env);
        // The video screen has its own PhotonView, separate from the posters'.
        video.AddComponent<PhotonView>();
        var yt = video.AddComponent<YouTubeScreenHelper>();
        yt.myYouTubePlayerScript = Child<YoutubePlayer>("ScreenVideoPlayer", video.transform);
        // The player is given a VideoPlayer on its own object. Its start and finish events go to
        // the screen helper.
        yt.myYouTubePlayerScript.videoPlayer = yt.myYouTubePlayerScript.gameObject.AddComponent<VideoPlayer>();
        yt.myYouTubePlayerScript.OnVideoStarted.AddListener(yt.OnVideoStart);
        yt.myYouTubePlayerScript.OnVideoFinished.AddListener(yt.OnVideoEnded);
        yt.toggleTheseObj.Add(Child<RawImage>("VideoScreen", video.transform).gameObject);

        var web = Child<WebPDFHelper>("WebPDF", env);
        // The picker canvas holds the URL field, its buttons, a PDF preview and a video preview.
        var picker = web.WebPDFCanvas = Obj("WebPDFCanvas", web.transform, false);
        picker.AddComponent<Canvas>();
        web.urlIF = Input("ContentURLInput", picker.transform);
        Button("ContentGoButton", picker.transform, web.PDFGoClicked);
        web.confirmButton = Button("ContentConfirmButton", picker.transform, web.ConfirmClicked).gameObject;
        Button("ContentCloseButton", picker.transform, web.Hide);
        web.myPDFViewer = Child<PDFViewer>("PreviewPDFViewer", picker.transform);
        web.previewYouTubeScript = Child<YoutubePlayer>("PreviewVideoPlayer", picker.transform, false);
        web.previewYouTubeScript.videoPlayer = web.previewYouTubeScript.gameObject.AddComponent<VideoPlayer>();
        web.previewYouTubeScript.OnVideoStarted.AddListener(web.OnVideoStartedCallback);
        // A 1920 by 1080 target with a 24-bit depth buffer. The preview image shows it, and
        // ResizeRawImages is given that image.
        web.targetRenderTextureRef = new RenderTexture(1920, 1080, 24);
        web.videoPlayerRawImage = Child<RawImage>("PreviewVideoImage", picker.transform);
        web.videoPlayerRawImage.texture = web.targetRenderTextureRef;
        picker.AddComponent<ResizeRawImages>().theseRawImages.Add(web.videoPlayerRawImage);

        var controls = Obj("ScreenControls", env);
        controls.AddComponent<Canvas>();
        var sc = controls.AddComponent<ScreenControlsHelper>();
        // The parenthesised assignment stores the container in the helper and yields the
        // GameObject, whose transform parents every control.
        var c = (sc.controlsContainer = Obj("ControlsContainer", controls.transform)).transform;
        sc.panelTitle = Label("ControlsTitle", c).gameObject;
        sc.presenterControlsButton = Button("PresentButton", c, sc.TryBecomePresenter).gameObject;
        sc.closeControlsButton = Button("StopPresentingButton", c, sc.StopBeingPresenter).gameObject;
        sc.nextSlideButton = Button("NextSlideButton", c, pdf.ShowNextSlide).gameObject;
        sc.prevSlideButton = Button("PrevSlideButton", c, pdf.ShowPreviousSlide).gameObject;
        sc.editContentButton = Button("EditContentButton", c, web.Show).gameObject;
        // Play calls ShowVideoControls with false, and pause calls it with its default argument.
        sc.playVideoButton = Button("PlayVideoButton", c, () => { yt.PlayVideoClicked(); sc.ShowVideoControls(false); }).gameObject;
        sc.pauseVideoButton = Button("PauseVideoButton", c, () => { yt.PauseVideoClicked(); sc.ShowVideoControls(); }).gameObject;
        yt.videoSlider = Child<Slider>("VideoSlider", c);
        yt.videoSlider.gameObject.AddComponent<VideoSliderHelper>();
        // The new slider value is dropped. The screen helper is only told the slider moved.
        yt.videoSlider.onValueChanged.AddListener(_ => yt.OnVideoSliderScrubbed());
        sc.videoSliderObj = yt.videoSlider.gameObject;
        sc.isPresentingGO = Obj("IsPresenting", c, false);
        sc.presenterNameText = Label("PresenterName", sc.isPresentingGO.transform);
    }

    static void BuildVideos(Transform env)
    {
        // The kiosk is a trigger zone carrying its player, play button script and trigger helper
        // together.
        var kiosk = Obj("Kiosk", env);
        kiosk.AddComponent<BoxCollider>().isTrigger = true;
        var player = kiosk.AddComponent<YoutubePlayer>();
        player.videoPlayer = kiosk.AddComponent<VideoPlayer>();
        player.youtubeUrl = KioskVideoUrl;
        var play = kiosk.AddComponent<VideoPlayButtonScript>();
        play.myYouTubePlayer = player;
        play.playButton = Button("KioskPlayButton", kiosk.transform, play.OnVideoPlayClicked).gameObject;
        // The player's finish event and the zone's exit event both go to the play-button script,
        // so an exit command on Kiosk reaches OnPlayerExitTrigger.
        player.OnVideoFinished.AddListener(play.OnVideoFinished);
        var zone = kiosk.AddComponent<TriggerHelper>();
        zone.onExitCallback = new UnityEvent();
        zone.onExitCallback.AddListener(play.OnPlayerExitTrigger);

        var lounge = Obj("Lounge", env);
        lounge.AddComponent<BoxCollider>().isTrigger = true;
        var loungeVideo = lounge.AddComponent<VideoPlayer>();
        // A relative URL, resolved by VideoPlayer. Track 0's direct audio volume is set to 0, so
        // the loop plays silent.
        loungeVideo.url = "lounge-loop.mp4";
        loungeVideo.SetDirectAudioVolume(0, 0);
        // Playback starts here at build time, before the trigger script that gets the player is
        // added.
        loungeVideo.Play();
        lounge.AddComponent<LoungeVideoTriggerScript>().myVideoPlayer = loungeVideo;
    }

    static void BuildSound(Transform env)
    {
        var sound = Child<GARRANEXSoundManager>("SoundManager", env);
        // The background source is taken from env itself, not from a child, and is null if env has
        // no AudioSource.
        sound.backgroundAudioSource = env.GetComponent<AudioSource>();
        var music = sound.myMusicSwitch = Child<MusicSwitchScript>("MusicSwitch", env);
        music.gameObject.AddComponent<Image>();
        music.mutedIcon = Obj("MusicOffIcon", music.transform);
        music.activeIcon = Obj("MusicOnIcon", music.transform);
        var volume = Child<Slider>("MusicVolumeSlider", env);
        // With minValue left at its default of 0, the volume runs from 0 to 0.1. Slider.value
        // clamps, so slide MusicVolumeSlider 0.05 passes 0.05 and slide MusicVolumeSlider 1 passes
        // 0.1.
        volume.maxValue = 0.1f;
        volume.onValueChanged.AddListener(sound.SetBkgVolume);

        var dance = Child<GARRANEXDanceFloorScript>("DanceFloor", env);
        // The radio player is on the dance floor object itself. The play and stop buttons call the
        // floor script.
        dance.radioPlayer = dance.gameObject.AddComponent<RadioPlayer>();
        dance.spectrumManager = Obj("Spectrum", dance.transform);
        dance.visualization = Obj("Visualization", dance.transform);
        Button("PlayRadioButton", dance.transform, dance.PlayRadio);
        Button("StopRadioButton", dance.transform, dance.StopRadio);
    }

    static void BuildSky(Transform env)
    {
        var sky = Child<SkyboxSwitcher>("Sky", env);
        // Skies in order day, sunset, night, at indexes 0, 1 and 2. The scene starts on the day
        // sky.
        sky.skyboxes = new List<Material> { new Material { name = "DaySky" }, new Material { name = "SunsetSky" }, new Material { name = "NightSky" } };
        RenderSettings.skybox = sky.skyboxes[0];
        var skyline = Child<BostonSkylineHelper>("Skyline", env);
        skyline.normalMaterial = new Material { name = "Skyline" };
        skyline.nightMaterial = new Material { name = "SkylineLit" };
        // Three buildings, each starting on the normal material and listed in the skyline helper.
        for (int i = 0; i < 3; i++)
        {
            var building = Child<MeshRenderer>("Building" + i, skyline.transform);
            building.material = skyline.normalMaterial;
            skyline.skylineRenderers.Add(building);
        }
        var cycle = Child<DayCycleHelper>("DayCycle", env);
        cycle.onColor = Color.white;
        cycle.offColor = new Color(0.5f, 0.5f, 0.5f, 1);
        string[] names = { "DayButton", "SunsetButton", "NightButton" };
        for (int i = 0; i < names.Length; i++)
        {
            // The copy gives each lambda its own index. Capturing i directly would leave all three
            // buttons seeing i's final value, 3, once the loop ends.
            int index = i;
            var button = Button(names[i], cycle.transform, () => cycle.SetDayCycle(index));
            // Images are added in button order, so DayCycleImages[0] is the day button's and
            // DayCycleImages[2] the night button's, matching the index each button passes.
            cycle.DayCycleImages.Add(button.gameObject.AddComponent<Image>());
        }
    }
}
