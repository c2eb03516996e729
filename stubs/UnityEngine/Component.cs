// Stands in for the Unity engine: UnityEngine.Component and UnityEngine.Behaviour (the parts on a GameObject).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Component, this stub has no tag, CompareTag, SendMessage or
    /// GetComponentInParent, and BroadcastMessage takes only a method name, without Unity's
    /// parameter and options overloads.
    /// </summary>
    public class Component : Object
    {
        internal GameObject ownerObject;

        public GameObject gameObject
        {
            get { return ownerObject; }
        }

        public Transform transform
        {
            get { return (object)ownerObject == null ? null : ownerObject.transform; }
        }

        internal override string GetName()
        {
            return (object)ownerObject == null ? base.GetName() : ownerObject.name;
        }

        internal override void SetName(string value)
        {
            if ((object)ownerObject == null)
                base.SetName(value);
            else
                ownerObject.name = value;
        }

        public T GetComponent<T>()
        {
            return ownerObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return ownerObject.GetComponent(type);
        }

        public T GetComponentInChildren<T>()
        {
            return ownerObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return ownerObject.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return ownerObject.GetComponentsInChildren<T>(includeInactive);
        }

        public void BroadcastMessage(string methodName)
        {
            ownerObject.BroadcastMessage(methodName);
        }

        internal override void DestroyNow()
        {
            EngineLoop.DestroyComponent(this);
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value)
                    return;
                enabledFlag = value;
                EngineLoop.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabledFlag && (object)ownerObject != null && ownerObject.activeInHierarchy; }
        }
    }
}
