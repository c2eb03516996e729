// Stands in for the Unity engine: AndroidJavaObject and AndroidJavaClass, and UnityPlayer.UnitySendMessage, a Java
// plug-in's way back to the game. There is no Android device or Java VM: CallStatic calls the public static method of
// that name on the plug-in stand-in that carries [AndroidJavaStandIn] with the Java class's name (stubs/XmppChat);
// for any other class the call is logged and does nothing. UnitySendMessage reaches the named object on a later frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        readonly string className;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Type standIn = typeof(AndroidJavaObject).Assembly.GetTypes().FirstOrDefault(t =>
                t.GetCustomAttribute<AndroidJavaStandInAttribute>() != null && t.GetCustomAttribute<AndroidJavaStandInAttribute>().ClassName == className);
            MethodInfo method = standIn == null ? null : standIn.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static);
            if (method == null)
            {
                Debug.Log("AndroidJavaObject " + className + "." + methodName + "(" + string.Join(", ", Array.ConvertAll(args ?? new object[0], a => a == null ? "null" : a.ToString())) + "): no Android device");
                return;
            }

            try
            {
                method.Invoke(null, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }

    // Marks a plug-in's stand-in with the name of the Java class that it stands in for.
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class AndroidJavaStandInAttribute : Attribute
    {
        public AndroidJavaStandInAttribute(string className)
        {
            ClassName = className;
        }

        public string ClassName { get; private set; }
    }

    // What a plug-in sends back: UnitySendMessage as Unity's player gives it to Java code, delivered by EngineLoop.Frame.
    internal static class UnityPlayer
    {
        sealed class Pending
        {
            public int frame;
            public float time;
            public Action action;
        }

        static readonly List<Pending> pending = new List<Pending>();

        static UnityPlayer()
        {
            ResetHooks.Add(() => pending.Clear());
        }

        // The method of the object of that name gets the text on a later frame.
        internal static void UnitySendMessage(string objectName, string methodName, string text)
        {
            Later(0f, () =>
            {
                GameObject target = GameObject.Find(objectName);
                if (target != null)
                    target.SendMessage(methodName, text, SendMessageOptions.DontRequireReceiver);
            });
        }

        // Stand-in only: the plug-in's own work that takes time (another writer in a chat room), run on the first later
        // frame that is at least seconds of game time away.
        internal static void Later(float seconds, Action action)
        {
            pending.Add(new Pending { frame = Time.frameCount, time = Time.time + seconds, action = action });
        }

        internal static void Deliver()
        {
            foreach (Pending due in pending.Where(p => p.frame < Time.frameCount && p.time <= Time.time).ToList())
            {
                pending.Remove(due);
                due.action();
            }
        }
    }
}
