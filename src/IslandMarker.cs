/*
 * Marks an island spot in the editor by drawing a small blue sphere gizmo at this object's
 * position.
 */
using UnityEngine;
using Assets.game.views;
using Assets.game.stateManager;
using Assets.game.views.Map;

public class IslandMarker : MonoBehaviour
{
    public GameObject IslandPrefab;

    void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawSphere(transform.position, 0.01f * 6.51041651f);
    }

}
