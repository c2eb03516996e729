/*
 * A shield soaks up incoming damage from its Life before the rest reaches the element. Regular
 * damage is absorbed first, then critical damage. At zero Life it destroys itself. Each end of
 * step can also drain Life by a configured amount. It records false for GetDamage.
 */
using System;
using System.Linq;
using assets.framework.core.repositories;

namespace Assets.game.match3.model.elements.effects
{
    /// <summary>
    /// Щит абсорбирует урон и убирается по количеству жизней
    /// </summary>
    public class ShieldEffect : EffectBase
    {
        /// <summary>
        /// Derived from "reduce_life" minus one and clamped at 0: a missing key or a value of 1
        /// gives 0, and 3 gives 2 per step.
        /// </summary>
        private readonly int _reduceLife;

        public ShieldEffect(string id, RawNode param) : base(id, param)
        {
            _reduceLife = Math.Max(0, param.GetInt("reduce_life", 1)-1);
            rules.Add(ActionType.GetDamage, false);
        }

        /// <summary>
        /// Damage and crit are reduced in place, so the caller sees only what got past the shield.
        /// With Life 3, damage 5 and crit 2: damage becomes 2, Life 0, crit stays 2. With Life 3,
        /// damage 1 and crit 4: Life goes to 2, damage 0, crit 2, Life 0. With Life 3, damage 1 and
        /// crit 1: Life ends at 1 and crit at 0.
        /// </summary>
        public override void SetDamage(ref int damage, ref int crit)
        {
            // A shield that is already destroyed leaves damage and crit untouched.
            if (IsDestroyed) return;
            base.SetDamage(ref damage, ref crit);
            if (damage > Life)
            {
                damage = damage - Life;
                Life = 0;
            }
            else
            {
                Life -= damage;
                damage = 0;
                // Crit is only absorbed when regular damage did not break the shield. Otherwise
                // crit passes through in full.
                if(crit > Life)
                {
                    crit = crit - Life;
                    Life = 0;
                }else
                {
                    Life = Math.Max(0, Life - crit);
                    crit = 0;
                }
            }
            if (Life == 0)
            {
                DoDestroy(this);
            }

        }

        protected override void OnEndStep()
        {
            base.OnEndStep();
            // Drains Life without calling DoDestroy in this method.
            Life = Math.Max(0, Life - _reduceLife);
        }
    }
}
