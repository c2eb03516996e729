/*
 * A spike trap element whose Process passes itself to the cell's trigger, where the damage and
 * removal rules live. MaxHp comes from max_hp in the node and defaults to the current Hp.
 */
using assets.framework.core.repositories;
using Assets.game.match3.model.events;

namespace Assets.game.match3.model.elements.behaviours.building
{
    public class SpikeTrap : BuildingElementBase
    {
        public SpikeTrap(string id, RawNode rawNode, ElementEvent elementEvent, RawNode param, Match3Map map, Match3Cell cell) : base(id, rawNode, elementEvent, param, map, cell)
        {
            MaxHp = rawNode.GetInt("max_hp", Hp);
            CurrentCategory = _elementEvent.buUseSpecialBuilding;
            ActivateDuration = 0.3f;
        }

        protected override void Process()
        {
            Cell.Trigger.Activate(this);
        }
    }
}
