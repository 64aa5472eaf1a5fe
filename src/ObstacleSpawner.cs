/*
 * Places one obstacle at this spawner. spawn picks a prefab index from allowedIndexes and takes
 * the prefab from the building or ground list in the Config singleton. It then instantiates the
 * prefab under this transform, names it with a random suffix, and applies the obstacle's own
 * height and yaw offsets.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class ObstacleSpawner : Spawner
{
    public bool isOnBuilding;

    public void setIsOnBuilding(bool building) {
        isOnBuilding = building;
    }

    [ContextMenu("Spawn")]
    public override void spawn()
    {
        if (!spawnDone)
        {
            // Set before anything is created, so repeated calls, including the Spawn context-menu
            // entry, make at most one obstacle.
            spawnDone = true;
            Vector3 spawnPos = transform.position;
            // The index is used on whichever list isOnBuilding selects, so it must be in range for
            // that list.
            int randomPrefabIndex = allowedIndexes.PickRandom();
            Object prefab = (isOnBuilding ? GenericSingleton<Config>.Instance.Prefabs.prefab_Obstacles_On_Buildings : GenericSingleton<Config>.Instance.Prefabs.prefab_Obstacles)[randomPrefabIndex];
            GameObject ret = Instantiate(prefab, spawnPos, Quaternion.identity) as GameObject;
            ret.transform.parent = transform;
            // The suffix runs from 0 to 998; Obstacle splits on the colon to recover the prefab
            // name.
            ret.transform.name = string.Format("{0}:{1}", prefab.name, Random.Range(0, 999));
            float heightFromFloor = 0f;
            float rotationY = 0f;
            Obstacle obstacle = ret.GetComponent<Obstacle>();
            if (obstacle)
            {
                heightFromFloor = obstacle.heigthFromFloor;
                rotationY = obstacle.rotationY;
            }
            // Yaw is spawnRotationY minus 180 plus the obstacle's rotationY: 90 and 30 give −60,
            // which is 300°.
            ret.transform.SetPositionAndRotation(new Vector3(ret.transform.position.x, ret.transform.position.y + heightFromFloor, ret.transform.position.z), Quaternion.Euler(ret.transform.rotation.x, spawnRotationY - 180f + rotationY, ret.transform.rotation.z));
        }
    }
}
