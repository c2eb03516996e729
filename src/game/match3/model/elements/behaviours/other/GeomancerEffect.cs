/*
 * An invisible effect element that, when its destroy effect ends, clears its own cell and a list
 * of linked cells. Every action is turned off, so it is only removed through the invisible_destroy
 * effect set in the constructor. OnEffectDestroyed is where that removal happens.
 */
using System.Collections.Generic;
using Assets.game.match3.model.elements.behaviours.simple;
using Assets.game.match3.model.events;
using assets.framework.core.events;
using Assets.game.match3.model.events.modelParams;

using assets.framework.core.repositories;

namespace Assets.game.match3.model.elements.behaviours.other
{
    public class GeomancerEffect : ElementBase
    {
        /// <summary>
        /// Ids of the cells cleared together with this effect; filled from outside, and clearing
        /// does not empty the list.
        /// </summary>
        public List<int> LinedCells = new List<int>();

        public GeomancerEffect(string id,
                          RawNode rawNode,
                          ElementEvent elementEvent,
                          RawNode param,
                          Match3Map map,
                          Match3Cell cell) : base(id, rawNode, elementEvent, param, map, cell)
        {
            AddBaseRule(ActionType.Destroy, false);
            AddBaseRule(ActionType.Damage, false);
            AddBaseRule(ActionType.Activate, false);
            AddBaseRule(ActionType.Move, false);
            AddBaseRule(ActionType.GetDamage, false);
            AddBaseRule(ActionType.Compare, false);
            CanCompare = false;
            AddBaseRule(ActionType.Switch, false);
            AddBaseRule(ActionType.Swap, false);
            AddBaseRule(ActionType.Cooldown, false);

            CurrentCategory = elementEvent.sUseSimple;
            // Loads the invisible_destroy effect from the repository, so the element disappears
            // without a visible destruction.
            SetEffect("invisible_destroy",
                      Map.Match3Repository.GetNode("effects/invisible_destroy"),
                      this, false);
            // Empties the cell's animation effect and sets zero delays, so removal starts at once.
            Cell.AnimationEffect = string.Empty;
            DestroyDelay = 0f;
            CreateDelay = 0f;
            DestroyDuration = 0.3f; 
            SpriteKey = string.Format("element_{0}", Id);
        }

        public override void OnEffectDestroyed(IModelParams param)
        {
            // The param must be a DestroyEffectParams, because dParam.Effect is read below without
            // a null check.
            var dParam = param as DestroyEffectParams;
            // The base handler runs first; the cells are cleared afterwards.
            base.OnEffectDestroyed(param);

            if (dParam.Effect == ActionType.Destroy)
            {
                // Only a Destroy effect clears cells; any other effect type leaves them alone.
                Cell.ClearElement(visually: true);

                foreach (var cellId in LinedCells)
                {
                    // The linked cells are cleared without the visual flag that the effect's own
                    // cell uses.
                    Map[cellId].ClearElement();
                }
            }
        }

        protected override void Process()
        {
        }
    }
}
