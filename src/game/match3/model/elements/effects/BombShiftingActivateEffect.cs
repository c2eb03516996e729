/*
 * Runs a bomb hit with shifting: each step removes this effect from its element, deals Damage to
 * CellElement, and then passes the map, CellElement and ActivatorElement to
 * Shifting.SimpleShiftingInteraction. The constructor reads the animation name and damage from the
 * node and records false for damage, destruction, activation and comparison of the holder.
 */
using System;
using System.Text;
using assets.framework.core.repositories;
using Assets.game.match3.model.elements.behaviours.bonus;

namespace Assets.game.match3.model.elements.effects
{
    /// <summary>
	/// Бомба, нанесение 5 урона ячейку и сдвиги по правилам.
	/// </summary>
    public class BombShiftingActivateEffect : EffectBase
    {
        public int Damage { get; private set; }
        /// <summary>
        /// Both targets must be assigned before OnStep runs, because OnStep calls into CellElement
        /// and hands both to the shifting routine.
        /// </summary>
        public ElementBase CellElement;
        public ElementBase ActivatorElement;

        public BombShiftingActivateEffect(string id, RawNode param) : base(id, param)
        {
            AnimationEffect = param.GetString("effect", String.Empty);
            // When the node has no "damage" key, the damage is 5, matching the class summary.
            Damage = param.GetInt("damage", 5);
            rules.Add(ActionType.GetDamage, false);
            rules.Add(ActionType.Destroy, false);
            rules.Add(ActionType.Activate, false);
            rules.Add(ActionType.Compare, false);
        }

        protected override void OnStep()
        {
            // The effect is cleared first, so damage and shifting run on an element that no longer
            // carries it.
            SelfElement.ClearEffect();
            CellElement.SetDamage(Damage);
            Shifting.SimpleShiftingInteraction(SelfElement.Map, CellElement, ActivatorElement);
        }
    }
}
