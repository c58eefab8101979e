/*
 * Synchronises a player avatar over Photon. The owner's copy samples its pose and animator into an
 * 8-short packet on a remote-config interval and sends it through SyncRPCHelper to its interest
 * group. Remote copies receive packets in ProcessCurrentData and interpolate toward them in Update
 * over one second. Each instance registers under its owner's actor number in
 * SyncRPCHelper.playerSyncScriptDict in Start and unregisters in OnDestroy. Positions travel as
 * PercentPositionHelper percentages ×100 and yaw ×10, and unchanged packets may be skipped up to a
 * threshold that depends on room size.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.RemoteConfig;

public class GARRANEXPlayerSyncScript : MonoBehaviourPunCallbacks
{
		/// <summary>
		/// Goal pose for a remote copy's interpolation, decoded from the latest packet.
		/// </summary>
		Vector3 targetPosition;
		Quaternion targetRotation;

		/// <summary>
		/// Start point of the interpolation: the transform and animator speed captured when the
		/// packet arrived.
		/// </summary>
		Vector3 refPosition;
		Quaternion refRotation;
		float refSpeed;
		float targetSpeed;

		/// <summary>
		/// Pitch and roll captured once in Start; packets carry only yaw, so these are reused for
		/// every target rotation.
		/// </summary>
		float xRot, zRot;
		Animator animator;
		Renderer[] myRenderers;

		public GameObject playerNameObjRef; //to be able to position nameObj itself
		public SpeechIndicatorHelper thisSpeechIndicatorScript;

		/// <summary>
		/// t is currentTime divided by timeToReachGoal; currentTime restarts at 0 on each packet.
		/// </summary>
		float t;
		float currentTime;
		float timeToReachGoal = 1f;
		/// <summary>
		/// Goes false once the target is reached, so Update stops writing the transform until the
		/// next packet.
		/// </summary>
		bool doUpdate = true;

		string myPhotonActorNum;

		//data check
		bool alwaysForceSendData = true;
		/// <summary>
		/// Last packet actually sent; while null, the next tick sends unconditionally.
		/// </summary>
		short[] prevPlayerData = null;
		public bool forceSendData = false;
		/// <summary>
		/// Number of consecutive unchanged ticks tolerated. With a threshold of 1, the count goes
		/// 0→1→2 over two skipped ticks, and on the third tick 2 &gt; 1 forces a send.
		/// </summary>
		int sameDataCheckThreshold = 4;
		int currentSameDataCheckCount = 0;

		/// <summary>
		/// Tolerances in packet units: 50 is 0.5 percent on x/z, 100 is 1 percent on y, 10 is 1
		/// degree of yaw, and 10 is 0.1 of speed or direction.
		/// </summary>
		short xzThreshold = 50;
		short yThreshold = 100;
		short rotThreshold = 10;
		short speedThreshold = 10;
		short directionThreshold = 10;

		//these could come from remote config, but we dont upadate during sesson anyway
		Vector3 playerNameStandingPos = new Vector3(0f, 2.2f, 0f);
		Vector3 playerNameSeatedPos = new Vector3(0f, 1.7f, 0f);

		/// <summary>
		/// Group that ChangeMyInterestGroup falls back to when remote config "changeInterestGroup"
		/// is false.
		/// </summary>
		public static byte defaultInterestGroup = 222;
		//for hiding other users
		bool iAmHidden = false;

		void Awake()
		{
				animator = GetComponent<Animator>();
				myRenderers = GetComponentsInChildren<Renderer>();
		}

		/// <summary>
		/// Removal is guarded because the key is only known once Start has run, and SyncRPCHelper
		/// may already be gone.
		/// </summary>
		void OnDestroy()
		{
				if (SyncRPCHelper.instance != null && SyncRPCHelper.instance.playerSyncScriptDict != null && myPhotonActorNum != null && SyncRPCHelper.instance.playerSyncScriptDict.ContainsKey(myPhotonActorNum))
				{
						SyncRPCHelper.instance.playerSyncScriptDict.Remove(myPhotonActorNum);
				}

				animator = null;
				myRenderers = null;
				playerNameObjRef = null;
				prevPlayerData = null;
		}

		// Use this for initialization
		void Start()
		{
				// Remote copies turn off root motion so that Update alone moves the transform.
				if (!photonView.IsMine)
				{
						animator.applyRootMotion = false;
				}

				// Reference and target both equal the spawn pose, so any interpolation before the
				// first packet holds the avatar still.
				t = 1;
				targetPosition = transform.position;
				targetRotation = transform.rotation;

				refPosition = transform.position;
				refRotation = transform.rotation;

				xRot = transform.eulerAngles.x;
				zRot = transform.eulerAngles.z;

				// Dictionary.Add throws if this owner's actor number is already registered.
				if (SyncRPCHelper.instance)
				{
						//dict
						SyncRPCHelper.instance.playerSyncScriptDict.Add(photonView.Owner.ActorNumber.ToString(), this);
						if (photonView.IsMine)
						{
								SyncRPCHelper.instance.localPlayerSyncScriptRef = this;

						}
				}

				//this should be set at creation time, and not be modified. so we can access this value in OnDestroy
				myPhotonActorNum = photonView.Owner.ActorNumber.ToString();

				//only local
				if (photonView.IsMine)
				{
						//do this repeatedly for own 
						StartCoroutine(SendDataToMasterRepeat());
				}

		}



		//NOTE: We have Update here instead of FU because, FU is fixedRate whereas Update is not
		void Update()
		{
				// Only remote copies interpolate; the owner's transform is driven locally.
				if (!photonView.IsMine)
				{
						if (!doUpdate)
						{
								return;
						}

						// Example: 0.25 s after a packet, t is 0.25 and the avatar is a quarter of
						// the way from the reference pose to the target. If another packet arrives
						// sooner than 1 s, interpolation restarts from wherever the avatar is at
						// that moment.
						currentTime += Time.deltaTime;
						t = currentTime / timeToReachGoal;
						if (t < 1)
						{
								transform.position = Vector3.Lerp(refPosition, targetPosition, t);
								transform.rotation = Quaternion.Slerp(refRotation, targetRotation, t);
								if (animator != null)
								{
										float s = Mathf.Lerp(refSpeed, targetSpeed, t);
										animator.SetFloat("Speed", s);
								}
						}
						else
						{
								// At t ≥ 1 the avatar snaps exactly onto the target and updating
								// stops.
								transform.position = targetPosition;
								transform.rotation = targetRotation;
								if (animator != null)
								{
										animator.SetFloat("Speed", targetSpeed);
								}
								doUpdate = false;
						}
				}
		}

		/// <summary>
		/// Ignored on the owner's copy. The method restarts interpolation from the current pose and
		/// decodes the packet. Example: data[3] = 1805 gives a yaw of 180.5°, and data[4] = 150
		/// gives speed 1.5. noRun forces the target speed to 0.
		/// </summary>
		public void ProcessCurrentData(short[] data, bool noRun = false)
		{
				if (photonView.IsMine)
				{
						return;
				}

				doUpdate = true;
				currentTime = 0;

				refPosition = transform.position;
				refRotation = transform.rotation;
				refSpeed = animator.GetFloat("Speed");

				//map from data                 
				targetPosition = new Vector3(data[0] / 100f, data[1] / 100f, data[2] / 100f);
				targetPosition = PercentPositionHelper.instance.GetActualPosition(targetPosition);
				targetRotation = Quaternion.Euler(xRot, data[3] / 10f, zRot);

				if (animator == null)
				{
						return;
				}

				refSpeed = animator.GetFloat("Speed");
				targetSpeed = data[4] / 100f;
				if (noRun)
				{
						targetSpeed = 0;
				}

				animator.SetFloat("Direction", data[5] / 100f);
				// On a state change, State is dropped to 0 at once and the new value is applied by
				// SetStateWithDelay.
				int newState = data[6];
				if (newState != animator.GetInteger("State"))
				{
						animator.SetInteger("State", 0);
						StartCoroutine(SetStateWithDelay(newState));
				}

				int newIsSpeaking = data[7];
				// Packet slot 7 is 1 while the sender is speaking; any other value hides the
				// indicator.
				if (newIsSpeaking == 1)
				{
						//speech indicator
						thisSpeechIndicatorScript.ShowSpeechIndicator();
				}
				else
				{
						thisSpeechIndicatorScript.HideSpeechIndicator();
				}

		}

		/// <summary>
		/// After 0.5 s of real time, applies the state. State 13 puts the name label at
		/// playerNameSeatedPos, and every other state uses playerNameStandingPos.
		/// </summary>
		IEnumerator SetStateWithDelay(int state)
		{
				yield return new WaitForSecondsRealtime(.5f);
				animator.SetInteger("State", state);

				if (state == 13)
				{
						if (playerNameObjRef != null)
						{
								//this is already set in the animator state. do here while the issue gets fixed
								playerNameObjRef.transform.localPosition = playerNameSeatedPos;
						}
				}
				else
				{
						if (playerNameObjRef != null)
						{
								playerNameObjRef.transform.localPosition = playerNameStandingPos;
						}
				}

		}

		IEnumerator TestPercentError()
		{
				while (true)
				{
						PercentPositionHelper.instance.LogError(transform.position);
						yield return new WaitForSecondsRealtime(5f);
				}
		}

		/// <summary>
		/// Runs for the owner's whole lifetime. "syncRate" is re-read every iteration, so a config
		/// change takes effect on the next tick; it defaults to 1 second.
		/// </summary>
		IEnumerator SendDataToMasterRepeat()
		{
				float waitTime;
				while (true)
				{
						//remote
						waitTime = ConfigManager.appConfig.GetFloat("syncRate", 1);
						yield return new WaitForSecondsRealtime(waitTime);

						//generate data packet
						short[] newData = GetCurrentData();


						if (prevPlayerData != null)
						{
								RecalcSameDataCheckThreshold();
								// Sends when the packet differs from the last one sent, or when
								// enough unchanged ticks have piled up; either way the skip count
								// restarts.
								if (!isDataSame(newData, prevPlayerData) || currentSameDataCheckCount > sameDataCheckThreshold)
								{
										SyncRPCHelper.instance.SendMyDataIG(newData, photonView.Group);
										prevPlayerData = newData;
										currentSameDataCheckCount = 0;
								}
								else
								{
										currentSameDataCheckCount++;
								}
						}
						else
						{
								//send data regardless on first sync
								SyncRPCHelper.instance.SendMyDataIG(newData, photonView.Group);

								prevPlayerData = newData;
								currentSameDataCheckCount = 0;
						}

				}
		}

		/// <summary>
		/// When remote config disables recalculation, the threshold is fixed at 4. Otherwise it
		/// scales with room size: under 10 players gives 1, under 20 gives 2, under 30 gives 3, and
		/// more gives 4. Example: 15 players gives 2. With no room, the previous value is kept.
		/// </summary>
		void RecalcSameDataCheckThreshold()
		{
				bool recalc = ConfigManager.appConfig.GetBool("recalcSameDataThreshold", true);
				if (!recalc)
				{
						sameDataCheckThreshold = 4;
						return;
				}

				Room r = PhotonNetwork.CurrentRoom;
				if (r == null)
				{
						return;
				}
				int currentPlayerCount = PhotonNetwork.CurrentRoom.PlayerCount;
				if (currentPlayerCount < 10)
				{
						sameDataCheckThreshold = 1;
				}
				else if (currentPlayerCount < 20)
				{
						sameDataCheckThreshold = 2;
				}
				else if (currentPlayerCount < 30)
				{
						sameDataCheckThreshold = 3;
				}
				else
				{
						sameDataCheckThreshold = 4;
				}
		}

		/// <summary>
		/// Does nothing if the view is already in targetIG. The packet is sampled before the group
		/// changes and, unless silent, is sent to the new group. SetInterestGroups then enables the
		/// new group without disabling any other.
		/// </summary>
		public void ChangeMyInterestGroup(byte targetIG, bool silent = false)
		{
				if (photonView.Group == targetIG)
				{
						return;
				}

				short[] newData = GetCurrentData();

				bool changeIG = ConfigManager.appConfig.GetBool("changeInterestGroup", true);
				if (!changeIG)
				{
						photonView.Group = defaultInterestGroup;
				}
				else
				{
						photonView.Group = targetIG;
				}

				//send data
				if (!silent)
				{
						SyncRPCHelper.instance.SendMyDataIG(newData, photonView.Group);
				}

				PhotonNetwork.SetInterestGroups(new byte[] { }, new byte[] { photonView.Group });
		}

		/// <summary>
		/// Returns false (meaning "send") whenever alwaysForceSendData is set. forceSendData is
		/// one-shot and is cleared as it is read. Otherwise each numeric slot must stay within its
		/// tolerance, and state and speaking must match exactly.
		/// </summary>
		bool isDataSame(short[] currentData, short[] prevData)
		{
				if (alwaysForceSendData)
				{
						return false;
				}

				if (forceSendData)
				{
						forceSendData = false; //reset
						return false;
				}

				if (Mathf.Abs(currentData[0] - prevData[0]) > xzThreshold) { return false; }
				if (Mathf.Abs(currentData[1] - prevData[1]) > yThreshold) { return false; }
				if (Mathf.Abs(currentData[2] - prevData[2]) > xzThreshold) { return false; }
				if (Mathf.Abs(currentData[3] - prevData[3]) > rotThreshold) { return false; }
				if (Mathf.Abs(currentData[4] - prevData[4]) > speedThreshold) { return false; }
				if (Mathf.Abs(currentData[5] - prevData[5]) > directionThreshold) { return false; }
				if (currentData[6] != prevData[6]) { return false; }
				if (currentData[7] != prevData[7]) { return false; }

				return true;

		}

		//use this just to increase readability
		private short[] GetCurrentData()
		{
				short[] currentData = new short[8];

				Vector3 playerPosition = PercentPositionHelper.instance.GetPercentPosition(transform.position);
				float yRotation = Clamp0360(transform.eulerAngles.y);

				currentData[0] = (short)Mathf.Round(playerPosition.x * 100);
				currentData[1] = (short)Mathf.Round(playerPosition.y * 100);
				currentData[2] = (short)Mathf.Round(playerPosition.z * 100);
				currentData[3] = (short)Mathf.Round(yRotation * 10);
				currentData[4] = (short)Mathf.Round(animator.GetFloat("Speed") * 100);
				currentData[5] = (short)Mathf.Round(animator.GetFloat("Direction") * 100);
				currentData[6] = (short)animator.GetInteger("State");
				currentData[7] = (short)(SpeechDetector.instance.isSpeaking ? 1 : 0);//speechingin bool

				return currentData;

		}

		/// <summary>
		/// Maps any angle into [0, 360). Example: 450 gives 450 − ceil(1.25)·360 = −270, then +360
		/// = 90. An input of 360 gives 0.
		/// </summary>
		float Clamp0360(float eulerAngles)
		{
				float result = eulerAngles - Mathf.CeilToInt(eulerAngles / 360f) * 360f;
				if (result < 0)
				{
						result += 360f;
				}
				return result;
		}

}


public class StateData
{
		public short x; //12 bit
		public short z; //12 bit
		public short y; //10 bit
		public short r; //10bit
		public byte s; //6bit
		public byte d; //6bit
		public byte a; //3 bit


}
