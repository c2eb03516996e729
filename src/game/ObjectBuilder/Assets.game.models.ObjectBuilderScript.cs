/*
 * Base builder that instantiates a prefab under a Placer object and tracks every created instance.
 * ClearObjects can destroy them all later. Each BuildObjects call adds to the list without
 * clearing it.
 */
namespace Assets.game.ObjectBuilder
{
    using System.Collections.Generic;
    using UnityEngine;

    public class ObjectBuilderScript : MonoBehaviour
    {
        public GameObject Placer;
        public GameObject ObjectPrefab;

        protected List<GameObject> CreatedObjects = new List<GameObject>();

        public virtual void BuildObjects()
        {
            // The copy is created at the Placer's world position, then reparented and given the
            // Placer's local scale.
            var gameObject = (GameObject)Instantiate(this.ObjectPrefab, this.Placer.gameObject.transform.position, Quaternion.identity);
            gameObject.transform.parent = this.Placer.transform;
            gameObject.transform.localScale = this.Placer.gameObject.transform.localScale;
            this.CreatedObjects.Add(gameObject);
        }

        /// <summary>
        /// Uses DestroyImmediate, then empties the list so later clears or resizes do not touch
        /// destroyed objects.
        /// </summary>
        public virtual void ClearObjects()
        {
            foreach (var obj in this.CreatedObjects)
            {
                DestroyImmediate(obj);
            }

            this.CreatedObjects.RemoveRange(0, this.CreatedObjects.Count);
        }
    }
}
