/*
 * Spawns missiles on a timer. Start schedules spawn by name, and each call picks a random prefab,
 * places it under this object at a random point, and overrides the speed of any Missile component
 * on it.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class MissileGenerator : MonoBehaviour
{
    [Header("Missiles")]
    public GameObject[] prefab_Missiles;
    public float missileSpeed = 100f;
    [Header("Spawning")]
    public float spawnTime = 2f;
    public float spawnDistance = 50f;
    // Use this for initialization
    private void Start()
    {
        // The first missile comes after spawnTime seconds, then one every spawnTime; with 2 that
        // is at 2 s, 4 s, 6 s.
        InvokeRepeating("spawn", spawnTime, spawnTime);
    }
 
    private void spawn()
    {
        Vector3 pos = Random.insideUnitSphere * spawnDistance;
        var prefab = prefab_Missiles[Random.Range(0, prefab_Missiles.Length)];

        GameObject ret = Instantiate(prefab, Vector3.zero, Quaternion.identity);
        Transform t = ret.transform;
        t.parent = transform;
        Missile m = ret.GetComponent<Missile>();
        if (m) 
        {
            m.speed = missileSpeed;
        }
        // World-space position, so missiles appear within spawnDistance of the world origin, not
        // of this generator.
        t.position = pos;
    }
}
