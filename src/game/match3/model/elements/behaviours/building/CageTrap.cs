/*
 * A hidden trap. Each time Process runs with an activator that has no current effect, the trap
 * puts its configured effect on that activator and spends one hit point. Once Hp reaches zero it
 * removes itself as a task element, so hp sets how many activators it can catch.
 */
using assets.framework.core.repositories;
using Assets.game.match3.model.events;

namespace Assets.game.match3.model.elements.behaviours.building
{
    public class CageTrap : BuildingElementBase
    {
        public CageTrap(string id, RawNode rawNode, ElementEvent elementEvent, RawNode param, Match3Map map,
            Match3Cell cell)
            : base(id, rawNode, elementEvent, param, map, cell)
        {
            CurrentCategory = _elementEvent.buUseSpecialBuilding;
            DestroyDuration = 0f;
            IsVisible = false;
        }

        protected override void Process()
        {
            if (Activator != null &&
                Activator.CurrentEffect == null &&
                CanAction(ActionType.Activate))
            {
                Activator.SetEffect(SettedEffectId,
                    Map.Match3Repository.GetNode("effects/" + SettedEffectId, '/'), this);
                Hp--;
            }
            if ((Hp > 0))
            {
                return;
            }
            Cell.ClearTaskElement(null, true, "nothing");
        }
    }
}
