/*
 * Drives background music volume. Update eases the AudioSource toward targetVolume every frame,
 * and callers set that target by muting, unmuting or holding Space to duck the music. The on/off
 * choice is kept in the "musicOn" ObscuredPrefs key and applied one second after Start. Remote
 * config "musicVolume" can replace the normal level.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.Storage;
using UnityEngine.UI;
using Photon.Pun;
using TMPro;
using System.Linq;
using Photon.Chat;
using ExitGames.Client.Photon;
using Unity.RemoteConfig;

using static UnityEngine.Mathf;

public class GARRANEXSoundManager : MonoBehaviour
{
		public static GARRANEXSoundManager instance;

		public AudioSource backgroundAudioSource;

		/// <summary>
		/// Ducked level, and the normal level that unducking and unmuting return to.
		/// </summary>
		float lowVolumeTarget = 0.0001f;
		float highVolumeTarget = 0.05f;

		/// <summary>
		/// Upper bound applied only by SetBkgVolume.
		/// </summary>
		float maxVolume = 0.06f;

		float targetVolume;
		bool isChangingVolume;
		/// <summary>
		/// Share of the remaining gap closed per frame: 0.1 when ducking or muting, 0.03 when
		/// restoring.
		/// </summary>
		float lerpFraction = 0.01f;

		public MusicSwitchScript myMusicSwitch;

		public bool isMuted = false;

		void Awake()
		{
				instance = this;
		}

		private void OnDestroy()
		{
				instance = null;
				backgroundAudioSource = null;
				myMusicSwitch = null;
		}


		// Use this for initialization
		void Start()
		{
				// Playback starts silent with the switch shown off; the saved preference is
				// applied by the delayed coroutine.
				backgroundAudioSource.volume = 0;
				myMusicSwitch.SetStateSilent(false);
				StartCoroutine(StartBkgMusicWithDelay());

				//override in remote config
				float configVolume = ConfigManager.appConfig.GetFloat("musicVolume", -1);
				// Only positive config values override, so the −1 default keeps the built-in
				// level.
				if (configVolume > 0)
				{
						highVolumeTarget = configVolume;
				}
		}

		void LerpVolume()
		{
				if (!isChangingVolume) { return; }
				// Example: easing from 0.05 toward 0.0001 at 0.1 gives about 0.045 on the next
				// frame. The fade speed depends on frame rate.
				backgroundAudioSource.volume = Mathf.Lerp(backgroundAudioSource.volume, targetVolume, lerpFraction);
				if (Mathf.Abs(backgroundAudioSource.volume - targetVolume) < 0.0001f)
				{
						isChangingVolume = false;
				}
		}

		// Update is called once per frame
		void Update()
		{
				LerpVolume();

				// Space is ignored while the user is typing, so text input does not duck the
				// music.
				if (AppManager.isTyping)
				{
						return;
				}

				if (Input.GetKeyDown(KeyCode.Space))
				{
						SuppressBackgroundMusic(true);
				}
				if (Input.GetKeyUp(KeyCode.Space))
				{
						SuppressBackgroundMusic(false);
				}

		}

		//call once only
		IEnumerator StartBkgMusicWithDelay()
		{
				yield return new WaitForSecondsRealtime(1f);
				bool musicOn = ObscuredPrefs.GetBool("musicOn", true);
				myMusicSwitch.SetStateSilent(musicOn);
				SetMusicOn(musicOn, true);
		}

		/// <summary>
		/// Clamps to [0, maxVolume] and applies the value immediately with no easing. It also
		/// becomes the level that unducking returns to. Example: 0.1 is clamped to 0.06. A value of
		/// 0 counts as muted, which blocks ducking.
		/// </summary>
		public void SetBkgVolume(float v)
		{
				//cant go more than x
				v = Mathf.Clamp(v, 0, maxVolume);
				backgroundAudioSource.volume = v;
				//hack to take care of the h>v condition
				//this is to fix the instructor joins in while audio is low 
				//he may not be able to hear it if we fix it at this very low point
				highVolumeTarget = v;

				isMuted = false;
				if (v < float.Epsilon)
				{
						isMuted = true;
				}
				ObscuredPrefs.SetFloat("backgroundVolume", v);
		}

		public void SuppressBackgroundMusic(bool state)
		{
				//dont proceed if muted
				if (isMuted)
				{
						return;
				}

				if (state)
				{
						targetVolume = lowVolumeTarget;
						isChangingVolume = true;
						lerpFraction = 0.1f;
				}
				else
				{
						targetVolume = highVolumeTarget;
						isChangingVolume = true;
						lerpFraction = 0.03f;
				}
		}

		/// <summary>
		/// Persists the choice, then fades to 0 when off or to highVolumeTarget when on; silent
		/// skips the toast.
		/// </summary>
		public void SetMusicOn(bool state, bool silent = false)
		{
				isMuted = !state;
				ObscuredPrefs.SetBool("musicOn", state);

				if (isMuted)
				{
						lerpFraction = 0.1f;
						if (!silent)
						{
								ToastManager.instance.ShowToast("Turning music off");
						}
						targetVolume = 0;
						isChangingVolume = true;
				}
				else
				{
						lerpFraction = 0.03f;
						if (!silent)
						{
								ToastManager.instance.ShowToast("Turning music on");
						}
						targetVolume = highVolumeTarget;
						isChangingVolume = true;
				}
		}

}
