/*
 * A plain holder pairing a building with its template and a cell id, with public fields and no
 * behaviour.
 */
using Assets.framework.models.buildings;
using UnityEngine;

namespace Assets.game.modelsView.buildings
{
    public class BuildingObjectView 
    {
        public Building Building;
        public BuildingTemplate Template;
        public int CellId;
    }
}
