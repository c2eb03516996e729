/*
 * Instead of one object at the Placer, puts a copy of the prefab on every UiBattleMarker found on
 * the Placer or its children. Each copy is placed at the marker's position, parented to the marker
 * and given the marker's local scale. The base build is not called.
 */
namespace Assets.game.ObjectBuilder
{
    using Assets.game.views.Map;

    using UnityEngine;

    public class MapMarkerBuilderScript : ObjectBuilderScript
    {
        public override void BuildObjects()
        {
            var markers = this.Placer.transform.GetComponentsInChildren<UiBattleMarker>();
            foreach (var marker in markers)
            {
                var gameObject = (GameObject)Instantiate(this.ObjectPrefab, marker.gameObject.transform.position, Quaternion.identity);
                gameObject.transform.parent = marker.transform;
                gameObject.transform.localScale = marker.gameObject.transform.localScale;
                this.CreatedObjects.Add(gameObject);
            }
        }
    }
}
