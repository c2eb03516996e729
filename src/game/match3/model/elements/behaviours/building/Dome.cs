/*
 * On each cooldown, raises the activate event and creates a new DomeBooster from the dome_booster
 * configuration, tagged with this building's UniqueId. Every booster created is kept. When the
 * building's hit points run out, Process ends the boosters that are still active before raising
 * the destroy event and clearing the cell. The view covers every cell on the map.
 */
using System.Collections.Generic;
using System.Linq;
using assets.framework.core.repositories;
using Assets.game.match3.model.boosters;
using Assets.game.match3.model.events;
using Assets.game.match3.model.events.modelParams;

namespace Assets.game.match3.model.elements.behaviours.building
{
    public class Dome : CooldownBuildingBase
    {
        public DomeBooster Booster { get; private set; }
        private readonly List<DomeBooster> _boosters = new List<DomeBooster>();

        public Dome(string id, RawNode rawNode, ElementEvent elementEvent, RawNode param, Match3Map map, Match3Cell cell)
            : base(id, rawNode, elementEvent, param, map, cell)
        {
            CurrentCategory = _elementEvent.buUseSpecialBuilding;
        }

        protected override void OnCooldown()
        {
            base.OnCooldown();
            Event.Call(CurrentCategory, this,
                new ElementTargetParams(this, ActionType.Activate));
            var boosterNode = Map.BoostersRepository.GetNode("dome_booster", '/').Dictionary;
            // Tags the booster node with this dome's id before the booster is built from it.
            boosterNode["dome_id"] = UniqueId;
            // A later cooldown replaces Booster; _boosters keeps every earlier one.
            Booster = new DomeBooster(Map, "dome_booster", new RawNode(boosterNode), Map.User);
            _boosters.Add(Booster);
        }

        protected override List<int> GetTargetCells()
        {
            var data = new List<int>();
            // Candidates are square-linked neighbours holding a non-building element with no
            // current effect.
            var cells = Cell.GetSquareLinks();
            foreach (var cellId in cells)
            {
                if (Map[cellId].Element != null &&
                    Map[cellId].Element.CurrentEffect == null &&
                    !(Map[cellId].Element is BuildingElementBase))
                {
                    data.Add(cellId);
                }
            }
            return data;
        }

        public override List<int> GetTargetsForView()
        {
            return Map.GetAllCells(null).Select(cell => cell.Id).ToList();
        }

        protected override void Process()
        {
            if (Hp > 0)
            {
                return;
            }
            // Only boosters still reporting IsActive are ended; the rest are left as they are.
            foreach (var booster in _boosters.Where(b => b.IsActive))
            {
                booster.DestroySelf();
            }
            Event.Call(CurrentCategory, this,
                new ElementTargetParams(this, ActionType.Destroy));
            Cell.ClearElement();
        }
    }
}
