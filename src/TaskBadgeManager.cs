/*
 * Keeps a registry of task badges keyed by uniqueID, counts how many are done, and drives the
 * badge overlay and the completion medal. Each badge's done state lives in ObscuredPrefs under its
 * own ID, so the count is rebuilt from storage each time instead of being kept as a running total.
 * Start collects the badges and paints them. TaskCompleted marks one badge, shows a toast and a
 * spawned effect at the player, then checks again three seconds later whether every task is done.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using CodeStage.AntiCheat.Storage;

public class TaskBadgeManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy. Badges read their colors through it, so it has to be
	/// set before any badge calls SetActive.
	/// </summary>
	public static TaskBadgeManager instance;
    public GameObject medalContent;
    public Color inactiveColor;
    public Color inactiveLogoColor;

	public Color activeColor;
	public Color activeIconColor;

    public GameObject badgesOverlay;

    public Transform taskBadgeContainer;

	/// <summary>
	/// Keyed by each badge's uniqueID. Dictionary.Add in Start throws on a duplicate ID, so IDs
	/// have to differ across badges.
	/// </summary>
	Dictionary<string, TaskBadgeScript> taskDict = new Dictionary<string, TaskBadgeScript>();

	public TextMeshProUGUI taskCountText;
	/// <summary>
	/// CheckAllComplete overwrites this on every call, so the increment in TaskCompleted only holds
	/// until the next recount.
	/// </summary>
	int completedTasks;

	public GameObject taskCompletedPrefab;
    private void Awake()
    {
		instance = this;
    }

    private void OnDestroy()
    {
        instance = null;
        badgesOverlay = null;
        taskBadgeContainer = null;
        taskDict.Clear();
        taskDict = null;
    }

    void Start()
    {
        badgesOverlay.SetActive(false);
		medalContent.SetActive(false);

		// This overload skips badges on inactive objects. If none are found, the dictionary is
		// empty.
		TaskBadgeScript[] tasks = taskBadgeContainer.GetComponentsInChildren<TaskBadgeScript>();

		taskDict.Clear();

		foreach (TaskBadgeScript task in tasks)
		{
            taskDict.Add(task.uniqueID, task);
            task.CheckAndActivate();
		}

        CheckAllComplete();

		taskCountText.text = completedTasks.ToString();
	}

	public void ShowTasksOrMedal()
	{
		// Passing true makes a complete set open the medal instead. Otherwise badges are repainted
		// from storage and the overlay opens.
		if (!CheckAllComplete(true))
		{
            foreach (KeyValuePair<string, TaskBadgeScript> item in taskDict)
            {
				item.Value.CheckAndActivate();
            }

            medalContent.SetActive(false);
            badgesOverlay.SetActive(true);
		}
    }

	public void TaskCompleted(string taskID)
	{
		if (taskDict.ContainsKey(taskID))
		{
            // Complete returns false once the ID is already stored, so a repeated trigger gives no
            // toast, effect or count change.
            if (taskDict[taskID].Complete())
            {
                if(!string.IsNullOrEmpty(taskDict[taskID].taskCompleteMssg))
                {
                    ToastManager.instance.showToast(taskDict[taskID].taskCompleteMssg);
                }
				else
				{
                    ToastManager.instance.showToast("Yay! You completed a quest!");
				}

				Instantiate(taskCompletedPrefab).transform.position = MinimapCamScript.instance.playerRef.position;
                
                completedTasks++;
                taskCountText.text = completedTasks.ToString();
                // The recount runs three unscaled seconds later, the same length as the toast
                // shown above.
                StartCoroutine(CheckAllCompleteDelay());
            }
		}
    }

	IEnumerator CheckAllCompleteDelay()
	{
        yield return new WaitForSecondsRealtime(3);
        CheckAllComplete();
    }

    public bool CheckAllComplete(bool manualClick = false)
    {
        completedTasks = 0;
        foreach (KeyValuePair<string, TaskBadgeScript> item in taskDict)
        {
            if (item.Value.CheckAndActivate())
            {
                completedTasks++;
            }
        }

        // An empty dictionary gives 0 >= 0, so having no tasks counts as all complete.
        if(completedTasks >= taskDict.Count)
        {
            badgesOverlay.SetActive(false);

            // The AllTasksDone flag lets the medal open automatically only once per stored
            // profile. A manual click opens it every time.
            if (!ObscuredPrefs.GetBool("AllTasksDone", false) && !manualClick)
            {
                ObscuredPrefs.SetBool("AllTasksDone", true);
                medalContent.SetActive(true);
			}

			if (manualClick)
			{
				medalContent.SetActive(true);
			}

			return true;
		}

        return false;
    }
}
