using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Showing and hiding: these switch the whole GameObject, so a hidden renderer or collider also drops out
/// of GetComponentsInChildren and physics.
/// </summary>
public static class GameObjectExtensions
{
    public static void Activate(this GameObject gameObject)
    {
        gameObject.SetActive(true);
    }

    public static void Deactivate(this GameObject gameObject)
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Instantiates the prefab as a child. It keeps the prefab's local placement unless worldPositionStays
    /// is set; resetTransform puts it on the parent's origin.
    /// </summary>
    public static GameObject AddChild(this GameObject parent, GameObject prefab, bool worldPositionStays = false, bool resetTransform = false)
    {
        GameObject child = UnityEngine.Object.Instantiate(prefab, parent.transform, worldPositionStays);
        if (resetTransform)
        {
            child.transform.localPosition = Vector3.zero;
            child.transform.localRotation = Quaternion.identity;
        }
        return child;
    }

    public static void DestroyChildren(this GameObject gameObject)
    {
        foreach (Transform child in gameObject.transform)
        {
            UnityEngine.Object.Destroy(child.gameObject);
        }
    }
}

public static class ComponentExtensions
{
    public static void Activate(this Component component)
    {
        component.gameObject.SetActive(true);
    }

    public static void Deactivate(this Component component)
    {
        component.gameObject.SetActive(false);
    }
}

public static class UIExtensions
{
    public static void SetText(this Text text, string value)
    {
        text.text = value ?? string.Empty;
    }

    public static void SetText(this Text text, int value)
    {
        text.text = value.ToString();
    }

    public static void SetText(this Text text, float value)
    {
        text.text = value.ToString();
    }

    public static void SetImage(this Image image, Sprite sprite)
    {
        image.sprite = sprite;
    }
}

public static class CollectionExtensions
{
    public static T PickRandom<T>(this IList<T> list)
    {
        return list[UnityEngine.Random.Range(0, list.Count)];
    }

    public static void Each<T>(this IList<T> list, Action<T, int> action)
    {
        for (int i = 0; i < list.Count; i++)
        {
            action(list[i], i);
        }
    }
}

public static class EventExtensions
{
    public static void SafeInvoke(this Action action)
    {
        action?.Invoke();
    }

    public static void SafeInvoke(this UnityEvent unityEvent)
    {
        unityEvent?.Invoke();
    }
}

public static class StringExtensions
{
    /// <summary>
    /// 0 when the text is not a whole number.
    /// </summary>
    public static int ToInt(this string value)
    {
        int.TryParse(value, out int result);
        return result;
    }
}

namespace EnumeratorExtension
{
}
