/*
 * Spawns one enemy under this spawner's transform per spawn cycle. spawn chooses a prefab,
 * instantiates it as a child, lifts and rotates it, then either programs a slash tutorial on it or
 * lets it start running. The spawnDone flag from the base class blocks further spawns until
 * cleanAll destroys the children and clears the flag. Tutorial mode, set through
 * setAsTutorialTrigger, takes precedence over the car and classic choices.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemySpawner : Spawner
{
    public bool isVertical;
    public float direction;


    public float enemiesRunningPercent = 0.6f;
    /// <summary>
    /// Chance from 0 to 1 that a non-tutorial spawn is a car. With 0.5, about half of those spawns
    /// are cars.
    /// </summary>
    public float percentOfCars = 0.5f;

    public void setEnemiesRunningPercent(float p)
    {
        enemiesRunningPercent = p;
    }

    [Header("Others")]
    float enemiesSpeed = 1;
    public void setEnemiesSpeed(float s)
    {
        enemiesSpeed = s;
    }

    /// <summary>
    /// Replaces the enemy's own heigthFromFloor only for the Slash tutorial, not for LongDistance.
    /// </summary>
    float TutorialHeigthFromFloor = 3.0f;
    public SlashTutorialType trigTutorial;

    public void setAsTutorialTrigger(bool isLongDistanceSlash) {
        trigTutorial = isLongDistanceSlash?SlashTutorialType.LongDistance:SlashTutorialType.Slash;
    }

    [ContextMenu("Spawn")]
    public override void spawn()
    {
        if (spawnDone == false)
        {
            spawnDone = true;

            Vector3 pos = transform.position;

            Object prefab;
            // Stays -1 for tutorial prefabs, becomes -2 to mark a car, or holds the chosen
            // allowedIndexes entry for a classic enemy. The car colouring after instantiation
            // checks for the -2 marker.
            int index = -1;

            // TRIGGER TUTORIAL ?
            if (trigTutorial == SlashTutorialType.Slash)
            {
                prefab = Config.Instance.Prefabs.prefab_EnemiesTutorial.PickRandom();
            }
            else if (trigTutorial == SlashTutorialType.LongDistance)
            {
                prefab = Config.Instance.Prefabs.prefab_EnemiesTutorial2.PickRandom();
            }
            // IS CAR ?
            else if (Random.Range(0, 1.0f) < percentOfCars)
            {
                prefab = Config.Instance.Prefabs.prefab_EnemyCars.PickRandom();
                index = -2;
            }
            // CLASSIC ?
            else
            {
                index = allowedIndexes.PickRandom();
                prefab = Config.Instance.Prefabs.prefab_Enemies[index];
            }

            GameObject child = Instantiate(prefab, pos, Quaternion.identity) as GameObject;
            Transform child_transform = child.transform;
            child_transform.parent = transform;
            // Appends a random number from 1000 to 9998 to the prefab name, giving for example
            // Name:4821.
            child_transform.name = string.Format("{0}:{1}", prefab.name, Random.Range(1000, 9999));

            if (index == -2)
            {
                Car.setRandomColor(child);
            }

            float _heigthFromFloor = 0;
            float _customYRotation = 0;

            // Prefabs without an Enemy component keep a zero height offset and zero custom
            // rotation, and they get no tutorial or running setup.
            Enemy enemy = child.GetComponent<Enemy>();
            if (enemy)
            {
                _heigthFromFloor = (trigTutorial == SlashTutorialType.Slash) ? TutorialHeigthFromFloor : enemy.heigthFromFloor;
                enemy.setVerticalDirection(isVertical, direction);
                _customYRotation = enemy.customYRotation;
            }

            // The lift is added to the spawn position. The Y angle is spawnRotationY minus 90 plus
            // the enemy's customYRotation, so 180 and 15 give 105.
            child_transform.SetPositionAndRotation(
                new Vector3(child_transform.position.x, child_transform.position.y + _heigthFromFloor, child_transform.position.z),
                Quaternion.Euler(
                    child_transform.rotation.x,
                    spawnRotationY - 90 + _customYRotation,
                    child_transform.rotation.z
                )
            );

            if (enemy)
            {
                // Tutorial enemies are never started running; only ordinary spawns use
                // enemiesRunningPercent and enemiesSpeed.
                if (trigTutorial != SlashTutorialType.None)
                {
                    enemy.programSlashTutorialOnThisEnemy(trigTutorial);
                }
                else
                {
                    enemy.startRunningIfNeeded(enemiesRunningPercent, enemiesSpeed);
                }
            }
        }
    }


    [ContextMenu("Clean All")]
    public void cleanAll()
    {
        List<GameObject> children = new List<GameObject>();
        // Children are copied to a list before any is destroyed. Clearing spawnDone lets the next
        // spawn call create an enemy again.
        foreach (Transform child in transform) children.Add(child.gameObject);
        children.ForEach(child => Destroy(child));
        spawnDone = false;
    }
}
