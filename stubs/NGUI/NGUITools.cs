// Stand-in for NGUI's NGUITools: helpers for building and changing the UI object tree.
using UnityEngine;

public static class NGUITools
{
    /// <summary>
    /// A new empty object under parent, at the parent's origin and on its layer.
    /// </summary>
    public static GameObject AddChild(GameObject parent)
    {
        GameObject go = new GameObject();
        Attach(parent, go);
        return go;
    }

    /// <summary>
    /// A copy of prefab under parent, at the parent's origin and on its layer.
    /// </summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab);
        Attach(parent, go);
        return go;
    }

    static void Attach(GameObject parent, GameObject go)
    {
        if (parent == null) return;
        Transform t = go.transform;
        t.parent = parent.transform;
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
        go.layer = parent.layer;
    }

    public static void SetActive(GameObject go, bool state)
    {
        if (go != null) go.SetActive(state);
    }

    /// <summary>
    /// The first T on t or on one of its parents.
    /// </summary>
    public static T FindInParents<T>(Transform t) where T : Component
    {
        while (t != null)
        {
            T comp = t.GetComponent<T>();
            if (comp != null) return comp;
            t = t.parent;
        }
        return null;
    }

    /// <summary>
    /// True when child is parent itself or lies anywhere below it.
    /// </summary>
    public static bool IsChild(Transform parent, Transform child)
    {
        while (child != null)
        {
            if (child == parent) return true;
            child = child.parent;
        }
        return false;
    }

    /// <summary>
    /// Destroys obj; a GameObject leaves its parent at once, so layouts no longer count it.
    /// </summary>
    public static void Destroy(Object obj)
    {
        if (obj == null) return;
        GameObject go = obj as GameObject;
        if (go != null) go.transform.parent = null;
        Object.Destroy(obj);
    }

    /// <summary>
    /// NGUI lets the widgets under go find their panel again; the stand-in keeps no such link.
    /// </summary>
    public static void MarkParentAsChanged(GameObject go)
    {
    }

    /// <summary>
    /// Puts go and everything below it on layer.
    /// </summary>
    public static void SetLayer(GameObject go, int layer)
    {
        go.layer = layer;
        SetChildLayer(go.transform, layer);
    }

    /// <summary>
    /// Puts everything below t (not t itself) on layer.
    /// </summary>
    public static void SetChildLayer(Transform t, int layer)
    {
        for (int i = 0; i < t.childCount; ++i)
        {
            Transform child = t.GetChild(i);
            child.gameObject.layer = layer;
            SetChildLayer(child, layer);
        }
    }

    /// <summary>
    /// Calls the method named funcName on every script of every active object.
    /// </summary>
    public static void Broadcast(string funcName)
    {
        foreach (GameObject go in Object.FindObjectsOfType<GameObject>())
        {
            go.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
        }
    }
}
