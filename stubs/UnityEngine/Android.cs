// Stands in for the Unity engine: AndroidJavaObject and AndroidJavaClass. There is no Android device or Java VM:
// each call is logged and does nothing.
using System;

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
            Debug.Log("AndroidJavaObject " + className + "." + methodName + "(" + string.Join(", ", Array.ConvertAll(args ?? new object[0], a => a == null ? "null" : a.ToString())) + "): no Android device");
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
