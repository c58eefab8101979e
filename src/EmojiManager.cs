/*
 * Spreads emoji reactions across a Photon room by batching them through the master client.
 * CreateMyEmoji, limited to one per second, packs the emoji index and optionally a
 * percentage-encoded position into a short array and sends it to the master. The master keeps the
 * latest request per actor in emojiRequestHash. A master-only coroutine broadcasts that table at a
 * Remote Config rate and clears it. Each client then spawns a rising sprite with sound for each
 * entry after a short random delay. When positions are randomized, senders spawn their own emoji
 * at once and skip their own entry in the broadcast.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Random = UnityEngine.Random;
using Photon.Realtime;

public class EmojiManager : MonoBehaviourPunCallbacks
{
    public static EmojiManager instance;


    public List<Sprite> emojis = new List<Sprite>();
    public List<AudioClip> audioClips = new List<AudioClip>();

    public GameObject emojiPrefab;

    [HideInInspector]
    public Transform playerTransformRef;

    [Header("Container for emojis")]
    public Transform emojiContainer;

    [Header("EmojiCap")]
    public bool capEmojis = true;
    /// <summary>
    /// Spawns from a broadcast are skipped while the container already holds this many children.
    /// </summary>
    public int capValue = 100;


    [Header("Emoji Pos")]
    public bool randomizePositions;
    public Renderer randomBoundsRenderer;

    /// <summary>
    /// Master-side buffer keyed by actor number; a second request from the same actor before the
    /// next flush replaces the first.
    /// </summary>
    ExitGames.Client.Photon.Hashtable emojiRequestHash = new ExitGames.Client.Photon.Hashtable();
    ExitGames.Client.Photon.Hashtable masterCopyOfRequestHash;

    /// <summary>
    /// Set for one real-time second after a send; CreateMyEmoji drops calls made in that window.
    /// </summary>
    bool coolingDown;

    //COROUTINE
    Coroutine currentRequestCoroutine;

    void Start()
    {
        if (currentRequestCoroutine != null)
        {
            StopCoroutine(currentRequestCoroutine);
            currentRequestCoroutine = null;
        }

        if (PhotonNetwork.IsMasterClient)
        {
            currentRequestCoroutine = StartCoroutine("ShareEmojiRequestsRepeat");
        }

        //forced off if no crowd manager.
        if (!StaticCrowdManager.instance) randomizePositions = false;

        //for 3rd person
        if (PlayerAnimationManager.instance)
        {
            playerTransformRef = PlayerAnimationManager.instance.transform;
        }
    }
    private void Update()
    {

    }

    IEnumerator autoEmoji()
    {


        while (true)
        {

            yield return new WaitForSecondsRealtime(Random.Range(0.1f, 0.5f));



            CreateThisEmoji(new short[] { (short)Random.Range(0, 3) });
        }
    }

    private void OnDestroy()
    {
        emojiRequestHash = null;
        masterCopyOfRequestHash = null;
        playerTransformRef = null;
        emojiPrefab = null;
        emojis = null;
        instance = null;
    }

    public void CreateMyEmoji(int index)
    {
        if (coolingDown) return;
        coolingDown = true;

        StartCoroutine(CompleteCooldown());

        short[] emojiData;
        //random obj.
        if (randomizePositions)
        {
            emojiData = new short[] { (short)index };
        }
        else
        {
            //we send positions as %
            Vector3 emojiPos = PercentPositionHelper.instance.GetPercentPosition(playerTransformRef.position + Vector3.up * 1.5f);
            // Example: a percent position of (0.253, 0.5, 1.0) becomes shorts 25, 50 and 100, so
            // each axis is kept to hundredths.
            emojiData = new short[] { (short)index, (short)(Mathf.Round(emojiPos.x * 100)),
                                                 (short)(Mathf.Round(emojiPos.y * 100)),
                                                 (short)(Mathf.Round(emojiPos.z * 100)) };
        }

        SendMyEmojiRequest(emojiData);
    }

    IEnumerator CompleteCooldown()
    {
        yield return new WaitForSecondsRealtime(1);
        coolingDown = false;
    }

    void SendMyEmojiRequest(short[] emojiData)
    {
        // Every request, including the master's own, goes through the master so that one client
        // batches them.
        photonView.RPC("TakeMyEmojiRequest", PhotonNetwork.MasterClient, emojiData);

        //Just create it for ourselves if its ramdomized, no need to wait.
        if (randomizePositions)
        {
            CreateThisEmoji(emojiData, true);
        }
    }

    [PunRPC]
    public void TakeMyEmojiRequest(short[] emojiData, PhotonMessageInfo i)
    {

        // Drops requests that reach a client which is no longer master, and drops malformed data
        // before buffering.
        if (!PhotonNetwork.IsMasterClient) return;
        if (!IsValidEmojiData(emojiData)) return;

        emojiRequestHash[i.Sender.ActorNumber] = emojiData;
    }


    IEnumerator ShareEmojiRequestsRepeat()
    {
        while (true)
        {
            // The interval is re-read from Remote Config on every pass, defaulting to 1 second.
            yield return new WaitForSecondsRealtime(Unity.RemoteConfig.ConfigManager.appConfig.GetFloat("syncRate", 1f));

            if (emojiRequestHash.Count > 0)
            {
                photonView.RPC("CreateEmojisRPC", RpcTarget.All, emojiRequestHash);
            }

            //still do this because it's OUR copy
            emojiRequestHash.Clear();
        }
    }

    [PunRPC]
    public void CreateEmojisRPC(ExitGames.Client.Photon.Hashtable emojiHash)
    {
        CreateEmojis(emojiHash);
    }

    /// <summary>
    /// Spawns one emoji immediately, without validation or the cap. atMyLocation replaces the
    /// decoded or random position with a point 1.5 units above the local player.
    /// </summary>
    void CreateThisEmoji(short[] data, bool atMyLocation = false)
    {
        int emojiIndex = data[0];
        var eSprite = Instantiate(emojiPrefab);
        var spriteRenderer = eSprite.GetComponent<SpriteRenderer>();
        spriteRenderer.sprite = emojis[emojiIndex];

        var audioSource = eSprite.GetComponent<AudioSource>();
        audioSource.clip = audioClips[emojiIndex];
        audioSource.volume = Unity.RemoteConfig.ConfigManager.appConfig.GetFloat("emjVol", 0.05f);

        if (MusicSwitchScript.instance != null)
        {
            if (!MusicSwitchScript.instance.isMuted)
            {
                audioSource.PlayDelayed(.1f);
            }
        }
        else
        {
            audioSource.PlayDelayed(.1f);
        }

        Vector3 sendingPos;
        if (randomizePositions)
        {
            // A random crowd member's position raised 1.5 units; when no crowd member is active, a
            // random point in the bounds renderer's box is used instead.
            sendingPos = StaticCrowdManager.instance.GetRandomPosition() + (Vector3.up * 1.5f);
            if (StaticCrowdManager.instance.activeCount == 0)
            {
                sendingPos = RandomPointInBounds(randomBoundsRenderer.bounds);
            }

        }
        else
        {


            // Decodes hundredths back to fractions (for example, 25 becomes 0.25), then
            // PercentPositionHelper maps them to world space.
            sendingPos = new Vector3(data[1] / 100f, data[2] / 100f, data[3] / 100f);

            sendingPos = PercentPositionHelper.instance.GetActualPosition(sendingPos);
        }


        if (atMyLocation)
        {
            sendingPos = playerTransformRef.position + (Vector3.up * 1.5f);


        }
        eSprite.transform.position = sendingPos;

        if (emojiContainer != null)
        {
            eSprite.transform.SetParent(emojiContainer, true);
        }
    }

    /// <summary>
    /// Broadcast path: it validates first, then waits 0.1 to 0.3 real-time seconds so entries in
    /// one batch appear at staggered times, then applies the cap.
    /// </summary>
    IEnumerator CreateThisEmojiCoroutine(short[] data)
    {
        if (!IsValidEmojiData(data)) yield break;

        yield return new WaitForSecondsRealtime(Random.Range(0.1f, 0.3f));

        bool canIDoThis = true;

        //quit quick to not overload.
        if (capEmojis && emojiContainer != null && emojiContainer.childCount >= capValue) canIDoThis = false;

        // Example: with capValue 100 and 100 emojis still under the container, this entry is
        // dropped; spawns resume as children are destroyed.
        if (canIDoThis)
        {
            int emojiIndex = data[0];
            var eSprite = Instantiate(emojiPrefab);
            var spriteRenderer = eSprite.GetComponent<SpriteRenderer>();
            spriteRenderer.sprite = emojis[emojiIndex];

            var audioSource = eSprite.GetComponent<AudioSource>();
            audioSource.clip = audioClips[emojiIndex];
            audioSource.volume = Unity.RemoteConfig.ConfigManager.appConfig.GetFloat("emjVol", 0.05f);

            if (MusicSwitchScript.instance != null)
            {
                if (!MusicSwitchScript.instance.isMuted)
                {
                    audioSource.PlayDelayed(.1f);
                }
            }
            else
            {
                audioSource.PlayDelayed(.1f);
            }


            Vector3 sendingPos;
            if (randomizePositions)
            {
                sendingPos = StaticCrowdManager.instance.GetRandomPosition() + (Vector3.up * 1.5f);
                if (StaticCrowdManager.instance.activeCount == 0)
                {
                    sendingPos = RandomPointInBounds(randomBoundsRenderer.bounds);
                }

            }
            else
            {
                sendingPos = new Vector3(data[1] / 100f, data[2] / 100f, data[3] / 100f);
                sendingPos = PercentPositionHelper.instance.GetActualPosition(sendingPos);
            }

            eSprite.transform.position = sendingPos;

            if (emojiContainer != null)
            {
                eSprite.transform.SetParent(emojiContainer, true);
            }
        }
    }


    void CreateEmojis(ExitGames.Client.Photon.Hashtable emojiHash)
    {
        foreach (System.Collections.DictionaryEntry pair in emojiHash)
        {
            // With randomized positions the local sender already spawned its own emoji, so that
            // actor's entry is skipped. With encoded positions, every entry, including our own, is
            // spawned here.
            if (!randomizePositions || PhotonNetwork.LocalPlayer.ActorNumber != (int)pair.Key)
            {
                StartCoroutine(CreateThisEmojiCoroutine(pair.Value as short[]));

            }

        }
    }



    /// <summary>
    /// Stops any running flush loop and restarts it only when this client is the new master, so
    /// broadcasting moves with the master role.
    /// </summary>
    public override void OnMasterClientSwitched(Photon.Realtime.Player newMasterClient)
    {
        if (currentRequestCoroutine != null)
        {
            StopCoroutine(currentRequestCoroutine);
            currentRequestCoroutine = null;
        }

        //If I'm the new master and I'm an actual new master. Not just joined.
        if (newMasterClient == PhotonNetwork.LocalPlayer && PhotonNetwork.IsMasterClient)
        {
            currentRequestCoroutine = StartCoroutine("ShareEmojiRequestsRepeat");
        }
    }

    private bool IsValidEmojiData(short[] data)
    {
        // Randomized positions need only the index; encoded ones need the index plus three
        // coordinates. Null or shorter arrays are rejected.
        if (data == null || data.Length < (randomizePositions ? 1 : 4)) return false;
        if (emojis == null || audioClips == null) return false;
        int emojiIndex = data[0];
        // The index must fit both lists; for example, with 5 sprites and 4 clips only 0 to 3 pass.
        return emojiIndex >= 0 && emojiIndex < emojis.Count && emojiIndex < audioClips.Count;
    }

    public static Vector3 RandomPointInBounds(Bounds bounds)
    {
        // Picks each axis independently and uniformly between the box's min and max.
        return new Vector3(
            Random.Range(bounds.min.x, bounds.max.x),
            Random.Range(bounds.min.y, bounds.max.y),
            Random.Range(bounds.min.z, bounds.max.z)
        );
    }
}
