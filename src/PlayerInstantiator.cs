/*
 * Spawns the local avatar when the scene starts. The saved avatar name picks a prefab under the
 * avatar resource folder; the position is a random point in boundsRenderer's bounds unless this
 * scene has a cached position, and the rotation comes from the cache or spawnTransform. The camera
 * is moved to that pose, the prefab is created over Photon or locally, and the component removes
 * itself after 5 s.
 */
using UnityEngine;

using Photon.Pun;
using CodeStage.AntiCheat.Storage;

public class PlayerInstantiator : MonoBehaviour
{
	public Transform spawnTransform;

	[Header("Within bounds")]
	public Renderer boundsRenderer;
	private string resourcePathPrefix = "GARRANEXAvatars/";
	private int chosenAvatarIndex;
	private string chosenAvatarName;

	// Start is called before the first frame update
	void Start()
	{
		chosenAvatarIndex = ObscuredPrefs.GetInt("avatarIndex", 0);
		chosenAvatarName = ObscuredPrefs.GetString("avatarName", "");




		Vector3 spawnVector = RandomPointInBounds(boundsRenderer.bounds);
		string sceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        if (AppManager.instance.positionCache.ContainsKey(sceneName) == true)
        {
			spawnVector = AppManager.instance.positionCache[sceneName];
        }

		Quaternion playerRotation = spawnTransform.rotation;
		if (AppManager.instance.rotationCache.ContainsKey(sceneName) == true)
		{
			playerRotation = AppManager.instance.rotationCache[sceneName];
		}

		if (EnvSceneReferences.instance.playerCam != null)
		{
			EnvSceneReferences.instance.playerCam.transform.position = spawnVector;
			EnvSceneReferences.instance.playerCam.transform.rotation = playerRotation;
		}
		if (AppManager.instance.singlePlayerMode == false)
		{
			// When not connected, no avatar is created and only an error is logged.
			if (PhotonNetwork.IsConnected == true)
			{
				GARRANEXDebug.Log("Networking instantiating the player");
				PhotonNetwork.Instantiate(resourcePathPrefix + chosenAvatarName, spawnVector, playerRotation, 0); 
			}
			else
			{
				//rare back to the future scenario
				GARRANEXDebug.LogError("In networked scene but not connected to photon");
			}

		}
		else
		{
			Instantiate(Resources.Load(resourcePathPrefix + chosenAvatarName, typeof(GameObject)), spawnVector, playerRotation);
			
		}

		Destroy(this, 5f);

	}



	/// <summary>
	/// Picks each axis independently between the bounds' min and max; bounds from (0,0,0) to
	/// (10,2,10) give x and z in 0 to 10 and y in 0 to 2.
	/// </summary>
	public static Vector3 RandomPointInBounds(Bounds bounds)
	{
		return new Vector3(
			 Random.Range(bounds.min.x, bounds.max.x),
			 Random.Range(bounds.min.y, bounds.max.y),
			 Random.Range(bounds.min.z, bounds.max.z)
		);
	}



}
