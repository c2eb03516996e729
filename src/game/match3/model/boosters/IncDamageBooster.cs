/*
 * Raises the map-wide damage multiplier during the cooldown period and takes the increase back
 * when the state turns off.
 */
using System.Collections.Generic;
using Assets.game.match3.model.events.modelParams;
using assets.framework.core.repositories;
using assets.framework.models.users;
using UnityEngine;

namespace Assets.game.match3.model.boosters
{
    class IncDamageBooster : StateOnCooldownBooster
    {
        private int _damage;
        
        public IncDamageBooster(Match3Map map, string id,
            RawNode descrNode, IUser user) : base(map, id, descrNode, user)
        {
            DamageModifier = descrNode.GetInt("damage_modifier", 1);
            // The increase is computed once, from the multiplier at construction. With a global
            // modifier of 2 and a damage_modifier of 3, it is 2*3-2 = 4, so the global value
            // becomes 6 on activation.
            _damage = Map.GlobalDamageModifer * DamageModifier - Map.GlobalDamageModifer;
        }

        public int DamageModifier { get; private set; }

        protected override void ActivateBooster(List<int> cells)
        {
            Map.GlobalDamageModifer += _damage;
            
            base.ActivateBooster(cells);
        }
        
        protected override void SetState(bool state)
        {
            if (state)
            {
                return;
            }

            Map.GlobalDamageModifer -= _damage;
            // Zeroing the stored increase means a repeated SetState(false) subtracts nothing
            // further.
            _damage = 0;
            Map.Event.Call(Map.Match3MapEvent.boosterUse, Map, new BoosterParams(this, ActionType.BoosterDestroy));
        }
    }
}
