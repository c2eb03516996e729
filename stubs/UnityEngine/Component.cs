// Stands in for the Unity engine: UnityEngine.Component and UnityEngine.Behaviour (the parts on a GameObject).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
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

        public string tag
        {
            get { return ownerObject.tag; }
            set { ownerObject.tag = value; }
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

        public bool CompareTag(string tag)
        {
            return ownerObject.CompareTag(tag);
        }

        public T GetComponent<T>()
        {
            return ownerObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return ownerObject.GetComponent(type);
        }

        public Component GetComponent(string type)
        {
            return ownerObject.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return ownerObject.GetComponents<T>();
        }

        public void GetComponents<T>(List<T> results)
        {
            ownerObject.GetComponents(results);
        }

        public Component[] GetComponents(Type type)
        {
            return ownerObject.GetComponents(type);
        }

        public T GetComponentInChildren<T>()
        {
            return ownerObject.GetComponentInChildren<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return ownerObject.GetComponentInChildren<T>(includeInactive);
        }

        public Component GetComponentInChildren(Type type)
        {
            return ownerObject.GetComponentInChildren(type);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return ownerObject.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return ownerObject.GetComponentsInChildren<T>(includeInactive);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            ownerObject.GetComponentsInChildren(includeInactive, results);
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            ownerObject.GetComponentsInChildren(results);
        }

        public Component[] GetComponentsInChildren(Type type)
        {
            return ownerObject.GetComponentsInChildren(type);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            return ownerObject.GetComponentsInChildren(type, includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return ownerObject.GetComponentInParent<T>();
        }

        public Component GetComponentInParent(Type type)
        {
            return ownerObject.GetComponentInParent(type);
        }

        public T[] GetComponentsInParent<T>()
        {
            return ownerObject.GetComponentsInParent<T>();
        }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            return ownerObject.GetComponentsInParent<T>(includeInactive);
        }

        public void SendMessage(string methodName)
        {
            ownerObject.SendMessage(methodName);
        }

        public void SendMessage(string methodName, object value)
        {
            ownerObject.SendMessage(methodName, value);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            ownerObject.SendMessage(methodName, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            ownerObject.SendMessage(methodName, value, options);
        }

        public void BroadcastMessage(string methodName)
        {
            ownerObject.BroadcastMessage(methodName);
        }

        public void BroadcastMessage(string methodName, object parameter)
        {
            ownerObject.BroadcastMessage(methodName, parameter);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            ownerObject.BroadcastMessage(methodName, options);
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            ownerObject.BroadcastMessage(methodName, parameter, options);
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
