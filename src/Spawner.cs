/*
 * Delays a spawn until the main camera gets close enough along x. OnEnable clears the done flag,
 * takes the configured spawn distance capped at the cull distance, and starts polling
 * SpawnerCheck. The first check that passes calls the overridable spawn once and stops the
 * polling.
 */
using UnityEngine;

public class Spawner : MonoBehaviour
{

	protected bool spawnDone;
	protected float spawnerDistance;
	public float spawnRotationY = 0f;

	private Transform mainCameraTransform;
	private Transform m_transform;

	virtual protected void OnEnable()
	{
		spawnDone = false;

		spawnerDistance = GameLoader.CurrentGameConfig.levelSpawnDistances;
		// The cap turns a spawn distance of 120 with a cull distance of 100 into 100.
		if (spawnerDistance > GameLoader.CurrentGameConfig.levelCullDistance)
		{
			spawnerDistance = GameLoader.CurrentGameConfig.levelCullDistance;
		}

		mainCameraTransform = GenericSingleton<MainLoop>.Instance.gameCamera.transform;
		m_transform = transform;

		// Each spawner polls every 1 to 1.2 seconds, and the first check runs at once.
		float defaultTime = 1f + UnityEngine.Random.Range(0f, 0.2f);
		InvokeRepeating("SpawnerCheck", 0, defaultTime);
	}

	protected void SpawnerCheck()
	{
		if (!spawnDone)
		{
			Vector3 playerPos = mainCameraTransform.position;
			if (playerPos.x + spawnerDistance > m_transform.position.x)
			{
				spawn();
				spawnDone = true;
				CancelInvoke("SpawnerCheck");
			}
		}
	}

	public virtual void spawn()
	{
	}

	protected void reactivateAllChildren()
	{
		for (int i = 0, max = transform.childCount; i < max; ++i)
		{
			transform.GetChild(i).gameObject.Activate();
		}
	}

	protected int[] allowedIndexes;

	public void setAllowedIndexes(int[] indexesList)
	{
		// Keeps a copy, so later edits to the caller's array do not reach this spawner.
		allowedIndexes = indexesList.Clone() as int[];
	}
}
