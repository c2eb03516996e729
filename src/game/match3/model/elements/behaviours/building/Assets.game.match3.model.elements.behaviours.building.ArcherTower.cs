/*
 * Archer tower building: on cooldown it picks up to MaxTargets cells at random, preferring
 * targetable cells next to buildings or fences. It applies its configured effect to their elements
 * and records them in TargetCells and AttackTarget. GetTargetsFromBuildings does the choosing, and
 * OnCooldown raises the event only when something was chosen.
 */
namespace Assets.game.match3.model.elements.behaviours.building
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Assets.game.match3.model.events.modelParams;

    using assets.framework.core.repositories;
    using assets.framework.models.users;

    using UnityEngine;

    public class ArcherTower : CooldownBuildingBase
    {
        #region Constructors

        /// <summary>
        /// This is the number of random picks per cooldown; with 1, the pick loop runs at most
        /// once.
        /// </summary>
        private const int MaxTargets = 1;

        public ArcherTower(
            string id,
            RawNode rawNode,
            global::Assets.game.match3.model.events.ElementEvent elementEvent,
            RawNode param,
            Match3Map map,
            Match3Cell cell)
            : base(id, rawNode, elementEvent, param, map, cell)
        {
            this.CurrentCategory = this._elementEvent.buUseSpecialBuilding;
            this.ActivateDuration = 0.8f;
        }

        #endregion

        #region Protected methods

        private bool IsBuildingOrFence(Match3Cell cell)
        {
            return this.Map.IsBuilding(cell) || this.Map.IsCategoryOf(cell, "fence");
        }

        /// <summary>
        /// Targetable cells linked to any building or fence are collected without duplicates, and
        /// when there are none, every targetable cell on the map is used. Each pick is removed from
        /// the list so it cannot repeat. AttackTarget is replaced on each call and filled with the
        /// chosen elements.
        /// </summary>
        private List<Match3Cell> GetTargetsFromBuildings()
        {
            var targets = new List<Match3Cell>();
            var buildings = this.Map.GetAllCells(this.IsBuildingOrFence).ToList();
            foreach (var cell in buildings)
            {
                foreach (var link in cell.ElementsLinks)
                {
                    if (link == -1)
                    {
                        continue;
                    }

                    if (!this.Map.CanBeATarget(this.Map[link]))
                    {
                        continue;
                    }

                    if (targets.Contains(this.Map[link]))
                    {
                        continue;
                    }

                    targets.Add(this.Map[link]);
                }
            }

            if (targets.Count == 0)
            {
                targets = this.Map.GetAllCells(this.Map.CanBeATarget).ToList();
            }

            this.AttackTarget = new ElementBase.AnimateTarget();
            var resultTargets = new List<Match3Cell>();
            for (var i = 0; i < MaxTargets; i++)
            {
                if (targets.Count == 0)
                {
                    break;
                }

                var target = targets[this.Map.FrameworkRandom.FromRange(targets.Count() - 1, 0)];
                resultTargets.Add(target);
                this.AttackTarget.DamageElements.Add(target.Element);
                targets.Remove(target);
            }

            return resultTargets;
        }

        protected override void OnCooldown()
        {
            base.OnCooldown();

            // TargetCells is cleared even when nothing is found, so it is empty after a cooldown
            // with no target.
            this.TargetCells.Clear();
            var targets = this.GetTargetsFromBuildings();
            if (targets.Count == 0)
            {
                return;
            }

            this.Event.Call(this.CurrentCategory, this, new ElementTargetParams(this, ActionType.Activate), null);
            foreach (var target in targets)
            {
                // The delay is added to the target's current start time, not used as a floor.
                target.Element.StartTime += 1.2f;
                target.Element.SetEffect(
                    this.SettedEffectId,
                    this.Map.Match3Repository.GetNode("effects/" + this.SettedEffectId, '/'),
                    this);

                this.TargetCells.Add(target.Id);
            }
        }

        /// <summary>
        /// This shows all simple and bonus cells, a wider set than GetTargetsFromBuildings chooses
        /// from.
        /// </summary>
        public override List<int> GetTargetsForView()
        {
            return this.Map.GetAllCells(cell => this.Map.IsSimple(cell) || this.Map.IsBonus(cell))
                .Select(cell => cell.Id).ToList();
        }

        #endregion
    }
}
