/*
 * Apiary building: each time its cooldown fires, it raises the use event and puts its configured
 * effect on neighbouring elements that have no effect yet and are not buildings. GetTargetCells
 * applies the same filter without changing anything, while GetTargetsForView returns every square
 * neighbour.
 */
namespace Assets.game.match3.model.elements.behaviours.building
{
    using System.Collections.Generic;

    using Assets.game.match3.model.events.modelParams;

    using assets.framework.core.repositories;

    using UnityEngine;

    public class Apiary : CooldownBuildingBase
    {
        #region Constructors

        public Apiary(
            string id,
            RawNode rawNode,
            global::Assets.game.match3.model.events.ElementEvent elementEvent,
            RawNode param,
            Match3Map map,
            Match3Cell cell)
            : base(id, rawNode, elementEvent, param, map, cell)
        {
            this.CurrentCategory = this._elementEvent.buUseSpecialBuilding;
        }

        #endregion

        #region Protected methods

        protected override void OnCooldown()
        {
            base.OnCooldown();
            // TargetCells is rebuilt from scratch on every cooldown.
            this.TargetCells.Clear();

            // The event is raised before neighbours are checked, so it fires even when no
            // neighbour qualifies.
            this.Event.Call(this.CurrentCategory, this, new ElementTargetParams(this, ActionType.Activate), null);

            var links = this.Cell.GetSquareLinks();
            if (links.Count == 0)
            {
                return;
            }

            foreach (var link in links)
            {
                if (this.Map[link].Element != null && this.Map[link].Element.CurrentEffect == null && !(this.Map[link].Element is BuildingElementBase))
                {
                    // Affected elements start once the apiary's activation ends. The effect node
                    // is read from the repository path "effects/" plus SettedEffectId.
                    this.Map[link].Element.StartTime = this.StartTime + ActivateDuration;
                    this.Map[link].Element.SetEffect(
                        this.SettedEffectId,
                        this.Map.Match3Repository.GetNode("effects/" + this.SettedEffectId, '/'),
                        this);
                    this.TargetCells.Add(link);
                }
            }
        }

        protected override List<int> GetTargetCells()
        {
            var targets = new List<int>();
            var links = this.Cell.GetSquareLinks();
            foreach (var link in links)
            {
                if (this.Map[link].Element != null && this.Map[link].Element.CurrentEffect == null && !(this.Map[link].Element is BuildingElementBase))
                {
                    targets.Add(link);
                }
            }

            return targets;
        }

        public override List<int> GetTargetsForView()
        {
            return this.Cell.GetSquareLinks();
        }

        #endregion
    }
}
