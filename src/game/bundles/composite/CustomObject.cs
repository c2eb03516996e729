/*
 * Combines a loaded prefab resource with a set of custom materials and, when instances are
 * created, applies the materials to named child renderers. The constructor reads the resource
 * node, then for each material entry takes a shared material from the repository or builds a local
 * one, along with a map from component type names to child object names. Loading starts every
 * material and the resource under one progress checker, whose completion marks the object
 * complete. CreateInstance then clones the prefab and assigns materials, optionally as copies made
 * for that instance. Unloading releases the materials and the resource, and the final unload
 * removes the object from its repository.
 */
using System;
using System.Collections.Generic;
using System.IO;
using assets.framework.core.repositories;
using Assets.game.bundles.repositories;
using Assets.game.bundles.simple;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.game.bundles.composite
{
    public class CustomObject : CompositeResource
    {
        /// <summary>
        /// Maps the type names allowed as keys under "apply_to" to component types; any other key
        /// makes CreateInstance throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, Type> _typesByName = new Dictionary<string, Type>();
        #region private fields
        private readonly CustomObjectResource _resource;
        /// <summary>
        /// One entry per material, in declaration order, each paired with a map from component type
        /// name to the names of the child objects that receive it.
        /// </summary>
        private readonly List<KeyValuePair<CustomMaterial, Dictionary<string, string[]>>> _applyTo = new List<KeyValuePair<CustomMaterial, Dictionary<string, string[]>>>();
        #endregion

        static CustomObject()
        {
            _typesByName.Add( "SkinnedMeshRenderer", typeof( SkinnedMeshRenderer ) );
            _typesByName.Add( "MeshRenderer", typeof( MeshRenderer ) );
            _typesByName.Add("ParticleSystem", typeof(ParticleSystem));
            _typesByName.Add("TrailRenderer", typeof(TrailRenderer));
        }

        #region construct
        public CustomObject(string baseUrl, RawNode rawNode, Repositories repositories) : base(rawNode, repositories)
        {
            _resource = new CustomObjectResource(baseUrl, rawNode.GetNode("resource"), repositories);

            RawNode materialsNode = rawNode.GetNode("materials");
			// ReSharper disable once LoopCanBeConvertedToQuery
            foreach (object obj in materialsNode.Array)
            {

                RawNode materialNode = new RawNode(obj);
                CustomMaterial material;

                if (materialNode.CheckKey("shared_material"))
                {
                    // Shared materials come from the repository by key and may be used by other
                    // objects; local ones are built here with local set to true and belong to this
                    // object alone.
                    material = repositories.SharedCustomMaterials[materialNode.GetString("shared_material")];
                }
                else
                {
                    material = new CustomMaterial(materialNode.GetNode("material"), repositories, true);
                }

                Dictionary<string, string[]> applyTo = new Dictionary<string, string[]>();
                _applyTo.Add(new KeyValuePair<CustomMaterial, Dictionary<string, string[]>>(material, applyTo));

                // Each key is a type name and each value a string array of child names, such as
                // "MeshRenderer" mapped to "Body" and "Head".
                Dictionary<string, object> typesOnGameObjects = materialNode.GetNode("apply_to").Dictionary;
				// ReSharper disable once LoopCanBeConvertedToQuery
                foreach (KeyValuePair<string, object> pair in typesOnGameObjects)
                {
                    RawNode names = new RawNode(pair.Value);
                    applyTo.Add(pair.Key, names.GetStringArray());
                }
            }
        }
        #endregion

        #region GameResource
        protected override void OnLoadWWW()
        {
            foreach (KeyValuePair<CustomMaterial, Dictionary<string, string[]>> pair in _applyTo)
            {
                CustomMaterial material = pair.Key;
                // All materials and the resource are registered with the same checker, whose
                // completion callback set below is the only place this object becomes complete.
                _progressChecker.Add(material);
                material.LoadWWW(_async);
            }

            _progressChecker.Add(_resource);
            _resource.LoadWWW(true, _async);

            _progressChecker.OnCompleteEvent = () =>
            {
                IsComplete = true;
            };
        }

        /// <summary>
        /// создает экземпляр объекта и назначает ему материалы
        /// </summary>
        /// <param name="copyMaterial">копировать общие материалы для этого экземпляра</param>
        /// <param name="copyMaterials">список, в который добавляются назначенные копии материалов</param>
        public GameObject CreateInstance(bool copyMaterial = false, List<Material> copyMaterials = null)
        {
            // The resource must be loaded, because its GameObject is the template cloned here.
            GameObject instance = Object.Instantiate(_resource.GameObject);
            // Uses the resource name, or when that is empty the file-name part of File:
            // "models/tree.unity3d" gives "tree.unity3d".
            instance.name = string.IsNullOrEmpty(_resource.Name) ? Path.GetFileName(_resource.File) : _resource.Name;

            // Turns off autoplay and stops playback on the root's Animation so the clone starts
            // still.
            if (instance.GetComponent<Animation>() != null)
            {
                instance.GetComponent<Animation>().playAutomatically = false;
                instance.GetComponent<Animation>().Stop();
            }

            Dictionary<CustomMaterial, Material> materials = null;

            if (copyMaterial)
            {
                materials = new Dictionary<CustomMaterial, Material>();
            }

            foreach (KeyValuePair<CustomMaterial, Dictionary<string, string[]>> pair in _applyTo)
            {
                CustomMaterial material = pair.Key;
                foreach (KeyValuePair<string, string[]> pair2 in pair.Value)
                {
                    string type = pair2.Key;
                    foreach (string gameObjectName in pair2.Value)
                    {
                        // FindChild looks up a name or relative path below the instance root.
                        Transform transform = instance.transform.FindChild(gameObjectName);
                        GameObject target = transform.gameObject;

                        // Gets the mapped component on the child, then takes the Renderer from the
                        // same object.
                        Component component = target.GetComponent(_typesByName[type]);

                        // With copyMaterial, each shared material is copied once per instance and
                        // the copy is reused for every child it applies to. One shared material on
                        // three children gives one copy, three assignments and three list entries
                        // of that copy. Local materials are always assigned directly.
                        if (copyMaterial && !material.Local)
                        {
                            Material copy;
                            // materials is not null here, because it is created whenever
                            // copyMaterial is true.
                            if (!materials.TryGetValue(material, out copy))
                            {
                                copy = material.GetCopy();
                                component.GetComponent<Renderer>().sharedMaterial = copy;
                                materials.Add(material, copy);
                            }
                            else
                            {
                                component.GetComponent<Renderer>().sharedMaterial = copy;
                            }
                            if (copyMaterials != null)
                                copyMaterials.Add(component.GetComponent<Renderer>().sharedMaterial);
                        }
                        else
                        {
                            component.GetComponent<Renderer>().sharedMaterial = material.Material;
                        }
                    }
                }
            }
            return instance;
        }

        public GameObject CreateInstance(string name, Vector3 position, bool copyMaterial = false, List<Material> copyMaterials = null)
        {
            GameObject instance = CreateInstance(copyMaterial, copyMaterials);

            // An empty name keeps the default name from the base overload.
            if (!string.IsNullOrEmpty(name))
            {
                instance.name = name;
            }

            instance.transform.position = position;

            return instance;
        }

        public GameObject CreateInstance(string name, Vector3 position, Vector3 euler, bool copyMaterial = false, List<Material> copyMaterials = null)
        {
            GameObject instance = CreateInstance(name, position, copyMaterial, copyMaterials);
            // Quaternion.Euler takes angles in degrees, and the result replaces the world
            // rotation.
            instance.transform.rotation = Quaternion.Euler(euler);

            return instance;
        }

        public GameObject CreateInstance(string name, Vector3 position, Vector3 euler, Vector3 scale, bool copyMaterial = false, List<Material> copyMaterials = null)
        {
            GameObject instance = CreateInstance(name, position, euler, copyMaterial, copyMaterials);
            // Scale is applied last, relative to the parent.
            instance.transform.localScale = scale;
            return instance;
        }

        public GameObject CreateInstance(string name)
        {
            // Uses the shared materials without copies, and sets the name even when it is null or
            // empty.
            GameObject instance = CreateInstance();
            instance.name = name;

            return instance;
        }

        protected override void OnTryUnload()
        {
            foreach (KeyValuePair<CustomMaterial, Dictionary<string, string[]>> pair in _applyTo)
            {
                // Releases each material entry once, then the resource.
                pair.Key.TryUnload();
            }

            _resource.TryUnload();
        }

        protected override void OnFinalUnload()
        {
            _applyTo.Clear();
            // Removes this object from CustomObjects by Id; the materials themselves were released
            // in OnTryUnload.
            _repositories.CustomObjects.Remove(Id);
        }
        #endregion
    }
}
