/*
 * Pools currency fragment objects, using the children of FragmentPoolContainer as the pool of
 * inactive instances. Start runs a coroutine that pre-builds InitPoolSize fragments. GetFragment
 * takes the first child, or instantiates a new fragment when the container is empty.
 * ReturnFragment deactivates a fragment and reparents it into the container, or destroys it once
 * the pool is over its limit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ObjectPooler : GenericSingleton<ObjectPooler>

{
    public Transform FragmentPoolContainer;

    public int MaxPoolSize = 70;
    public int InitPoolSize = 20;

    private void Start()
    {
        StartCoroutine(GeneratePool());
    }

    IEnumerator GeneratePool()
    {
        Vector3 pos = new Vector3(-100, -100, 100);
        for (int i = 0; i < InitPoolSize; i++)
        {
            var frag = Instantiate(Config.Instance.Prefabs.prefab_Currency.gameObject, pos, Quaternion.identity);
            // Creates one fragment per frame, so the default of 20 takes 20 frames to fill.
            yield return new WaitForEndOfFrame();

            ReturnFragment(frag);
        }
    }

    public GameObject GetFragment()
    {
        if (FragmentPoolContainer.childCount > 0)
        {

            GameObject go = FragmentPoolContainer.GetChild(0).gameObject;
            // Taken out of the pool, so the next call gets another fragment.
            go.transform.SetParent(null);
            go.Activate();
            return go;
        }
        else
        {
           var frag = Instantiate(Config.Instance.Prefabs.prefab_Currency.gameObject, new Vector3(-100, -100, 100), Quaternion.identity);
            frag.Activate();
            return frag;
        }
    }

    public void ReturnFragment(GameObject go)
    {
        // The test is strict, so the pool can grow to MaxPoolSize + 1 children (71 with the
        // default 70) before returned fragments are destroyed.
        if(FragmentPoolContainer.childCount > MaxPoolSize)
        {
            Destroy(go);
            return;
        }

        go.Deactivate();
        go.transform.SetParent(FragmentPoolContainer);
    }
}
