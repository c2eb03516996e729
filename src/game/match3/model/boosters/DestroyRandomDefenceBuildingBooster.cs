/*
 * Destroys a random defence building outright and charges moves for it. It takes the building's
 * current Hp as the damage and then reuses the random-defence-building strike.
 */
using System.Collections.Generic;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.events.modelParams;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.game.match3.model.boosters
{
    /// <summary>
    /// Destroys random building on the field
    /// </summary>
    class DestroyRandomDefenceBuildingBooster : DamageRandomDefenceBuildingBooster
    {
        public DestroyRandomDefenceBuildingBooster(Match3Map map, string id, RawNode descrNode, IUser user) : base(map, id, descrNode, user)
        {
            StepsCost = descrNode.GetInt("steps_cost", 1);
        }

        public int StepsCost { get; private set; }

        protected override void ActivateBooster(List<int> cells)
        {
            // The move cost is capped at the moves left: with 2 steps and a cost of 3, it adds -2,
            // leaving 0.
            Map.AddMoves(Map.Steps >= StepsCost ? -StepsCost : -Map.Steps);
            // GetCells ignores its argument and caches the random pick, so the base call below
            // strikes this same building. At least one defence building must exist, which
            // CheckAvailable requires.
            var buildingBase = GetCells(-1)[0].Element as BuildingElementBase;
            Damage = buildingBase.Hp;
            base.ActivateBooster(cells);
        }
    }
}
