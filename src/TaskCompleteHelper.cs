/*
 * Passes a configured task ID to TaskBadgeManager, from a direct CompleteTheTask call or, with
 * fireOnTriggerEntry set, when any collider enters.
 */
using UnityEngine;
using CodeStage.AntiCheat.Storage;

public class TaskCompleteHelper : MonoBehaviour
{
    [Header("The task that is completed")]
    public string taskID;

    [Header("Optional")]
    public bool fireOnTriggerEntry = false;

	private void OnTriggerEnter(Collider other)
	{
        if(fireOnTriggerEntry)
		{
            CompleteTheTask();
		}
	}

	public void CompleteTheTask()
	{
        TaskBadgeManager.instance.TaskCompleted(taskID);
    }
}
