/*
 * Draws a yellow sphere gizmo at this object's position in the editor and does nothing else.
 */
using Assets.framework.models.pve_maps.zones.battles;
using UnityEngine;

namespace Assets.game.views.Map
{
    public class UiBattleMarker : MonoBehaviour
    {
        private void OnDrawGizmos()
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawSphere(transform.position, 0.065104167F);
        }
    }
}
