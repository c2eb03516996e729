/*
 * Strips one configured effect type from the elements in the cells returned by GetCells, then
 * resolves the board without spending a move.
 */
using System.Collections.Generic;
using Assets.game.match3.model.events.modelParams;
using assets.framework.core.repositories;
using assets.framework.models.users;
using UniLinq;

namespace Assets.game.match3.model.boosters
{
    class DestroyEffectBooster : DamageBooster
    {
        protected string EffectType;

        public DestroyEffectBooster(Match3Map map, string id, RawNode descrNode, IUser user)
            : base(map, id, descrNode, user)
        {
            // Names the effect to remove; it is compared by Id with each element's CurrentEffect.
            EffectType = descrNode.GetString("effect_type", string.Empty);
        }

        protected override void ActivateBooster(List<int> cells)
        {
            foreach (var cell in GetCells(cells[0]))
            {
                // Only elements whose current effect matches EffectType are cleared. Empty cells,
                // elements without an effect, and other effects are left alone.
                if (!cell.IsEmpty && cell.Element.CurrentEffect != null &&
                    cell.Element.CurrentEffect.Id == EffectType)
                {
                    cell.Element.SetEffect(null);
                }
            }

            Map.GameMatch3NoStep();
        }

        public override bool CheckAvailable()
        {
            // Counts cells that already carry the effect or could receive it. The booster
            // therefore stays available even when nothing is affected yet, while CheckActivate
            // still requires an effect that is actually present.
            var count = Map.GetAllCells(cell => (Map.IsHasEffect(cell) && cell.Element.CurrentEffect.Id == EffectType)
                || Map.CanMakeEffect(cell, EffectType)).Count();

            return count > 0;
        }

        public override bool CheckActivate(List<int> cells)
        {
            // An empty list returns false before cells[0] is read.
            return cells.Count > 0 && GetCells(cells[0])
                .Any(cell => Map.IsHasEffect(cell) && cell.Element.CurrentEffect.Id == EffectType);
        }
    }
}
