// Stand-in for NGUI's EventDelegate: a callback kept in a list (a tween's onFinished, a toggle's or
// an input's onChange, a button's onClick), run when that event happens. One set in a prefab names
// its target component and the method to call on it, as the inspector wires it (parameters left unset).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    readonly Callback mCallback;
    [SerializeField] MonoBehaviour mTarget;
    [SerializeField] string mMethodName;

    public EventDelegate()
    {
    }

    /// <summary>
    /// A one-shot delegate leaves its list after it has run once.
    /// </summary>
    public bool oneShot;

    public EventDelegate(Callback call)
    {
        mCallback = call;
    }

    public void Execute()
    {
        if (mCallback != null) mCallback();
        else if (mTarget != null && !string.IsNullOrEmpty(mMethodName))
        {
            // Parameters that the inspector leaves unset take their defaults.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            MethodInfo method = mTarget.GetType().GetMethod(mMethodName, flags, null, Type.EmptyTypes, null) ?? mTarget.GetType().GetMethod(mMethodName, flags);
            object[] args = Array.ConvertAll(method.GetParameters(), p => p.HasDefaultValue ? p.DefaultValue
                : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null);
            method.Invoke(mTarget, BindingFlags.DoNotWrapExceptions, null, args, null);
        }
    }

    /// <summary>
    /// Runs every delegate of the list in order, dropping the one-shot ones.
    /// </summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (EventDelegate del in list.ToArray())
        {
            if (del.oneShot) list.Remove(del);
            del.Execute();
        }
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        return Add(list, callback, false);
    }

    /// <summary>
    /// Adds callback to the list unless it is there already.
    /// </summary>
    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        foreach (EventDelegate del in list)
        {
            if (del.mCallback == callback)
            {
                del.oneShot &= oneShot;
                return del;
            }
        }
        EventDelegate added = new EventDelegate(callback) { oneShot = oneShot };
        list.Add(added);
        return added;
    }

    public static bool Remove(List<EventDelegate> list, Callback callback)
    {
        for (int i = 0; i < list.Count; ++i)
        {
            if (list[i].mCallback == callback)
            {
                list.RemoveAt(i);
                return true;
            }
        }
        return false;
    }
}
