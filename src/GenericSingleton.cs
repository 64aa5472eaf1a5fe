using UnityEngine;

/// <summary>
/// A MonoBehaviour that registers itself as the one instance of T when it wakes. Before any has woken,
/// Instance looks for one in the scene.
/// </summary>
public class GenericSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
            }
            return instance;
        }
    }

    protected virtual void Awake()
    {
        instance = this as T;
    }

    protected virtual void OnApplicationQuit()
    {
    }
}
