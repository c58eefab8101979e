using System.Text;
using System;
using UnityEngine;
using Unity.Cloud.UserReporting;
using Unity.Cloud.UserReporting.Client;
using Unity.Cloud.UserReporting.Plugin;
using UnityEngine.UI;

public class GARRANEXUserReportHelper : MonoBehaviour
{

		/// <summary>
		/// Gets or sets a reference to the user report that was created.
		/// </summary>
		public UserReport CurrentUserReport { get; private set; }

		/// <summary>
		/// The _is creating user report.
		/// </summary>
		private bool isCreatingUserReport = false;

		/// <summary>
		/// The _is submitting.
		/// </summary>
		private bool isSubmitting = false;

		/// <summary>
		/// The UnityUserReporting updater will be instantiated and started by default when the plugin is ready.
		/// </summary>
		private UnityUserReportingUpdater unityUserReportingUpdater = new UnityUserReportingUpdater();

		[Tooltip("A value indicating whether the hotkey is enabled (Left Alt + Left Shift + B).")]
		public bool IsHotkeyEnabled = false;

		// Use this for initialization
		private void Start()
		{
				UnityUserReporting.Configure(GetConfiguration());

				var pingUrl = string.Format("https://userreporting.cloud.unity3d.com/api/userreporting/projects/{0}/ping", UnityUserReporting.CurrentClient.ProjectIdentifier);
				UnityUserReporting.CurrentClient.Platform.Post(pingUrl,
						"application/json",
						Encoding.UTF8.GetBytes("\"Ping\""),
						(upload, download) => { },
						(result, bytes) => { });

		}

		private UserReportingClientConfiguration GetConfiguration()
		{
				return new UserReportingClientConfiguration();
		}

		// Update is called once per frame
		private void Update()
		{
				if (this.IsHotkeyEnabled && (Input.GetKey(KeyCode.LeftAlt) && Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.B)))
				{
						Debug.Log("Will create user report");
						this.CreateUserReport();
				}

				this.unityUserReportingUpdater.Reset();
				StartCoroutine(this.unityUserReportingUpdater);
		}

		/// <summary>
		/// Creates the user report.
		/// </summary>
		public void CreateUserReport()
		{
				if (this.isCreatingUserReport)
				{
						return;
				}
				Debug.Log("creating user report");
				this.isCreatingUserReport = true;

				UnityUserReporting.CurrentClient.TakeScreenshot(1024, 1024, (s) =>
				{
				});


				UnityUserReporting.CurrentClient.CreateUserReport((br) =>
				{
						Debug.Log("created a user report");
						if (string.IsNullOrEmpty(br.ProjectIdentifier))
						{
								Debug.LogWarning("The user report's project identifier is not set. Please setup cloud services using the Services tab or manually specify a project identifier when calling UnityUserReporting.Configure().");
						}

						//custom dimensions
						var platformName = "Unknown";
						var platformVersion = "0.0";
						foreach (var nv in br.DeviceMetadata)
						{
								if (nv.Name == "Platform")
								{
										platformName = nv.Value;
								}
								if (nv.Name == "Version")
								{
										platformVersion = nv.Value;
								}
						}

						br.Dimensions.Add(new UserReportNamedValue("Platform.Version", string.Format("{0}.{1}", platformName, platformVersion)));
						CurrentUserReport = br;
						this.isCreatingUserReport = false;
						Debug.Log("will submit report");

						//auto send
						SubmitUserReport();
				});
		}

		/// <summary>
		/// Submits the user report. 
		/// </summary>
		public void SubmitUserReport()
		{
				if (this.isSubmitting || this.CurrentUserReport == null)
				{
						return;
				}

				Debug.Log(" submitting report");

				this.isSubmitting = true;
				this.CurrentUserReport.Summary = "User gen report summary";

				this.CurrentUserReport.Dimensions.Add(new UserReportNamedValue("Category", "BTNuserReportDim"));
				this.CurrentUserReport.Fields.Add(new UserReportNamedValue("Category", "BTNuserReportField"));

				UnityUserReporting.CurrentClient.SendUserReport(this.CurrentUserReport, /* upload progress */(uploadProgress, downloadProgress) =>
				{

				},
				/* success callback (api key is only available after this method is called, so that it can be retrieved in callback) */
				(success, br) =>
				{
						if (!success) { ToastManager.instance.ShowToast("Error submitting user bug report"); }
						else
						{
								ToastManager.instance.ShowToast("Bug report submitted! Thank you.");
						}
						this.CurrentUserReport = null;
						this.isSubmitting = false;
				});

		}

}
