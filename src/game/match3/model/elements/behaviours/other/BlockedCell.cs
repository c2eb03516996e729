/*
 * Makes a cell permanently unusable. The constructor turns off destroy, activate, compare, move,
 * switch and swap, gives the element an empty event category and sprite, and cuts the cell out of
 * its neighbours' links.
 */
using Assets.game.match3.model.elements.behaviours.simple;
using assets.framework.core.events;
using Assets.game.match3.model.events.modelParams;

using assets.framework.core.repositories;
using Assets.game.match3.model.events;

namespace Assets.game.match3.model.elements.behaviours.other
{
    public class BlockedCell : ElementBase
    {
        public BlockedCell(string id,
                             RawNode rawNode,
                             ElementEvent elementEvent,
                             RawNode param,
                             Match3Map map,
                             Match3Cell cell) : base(id, rawNode, elementEvent, param, map, cell)
        {
            AddBaseRule(ActionType.Destroy, false);
            AddBaseRule(ActionType.Activate, false);
            AddBaseRule(ActionType.Compare, false);
            CanCompare = false;
            AddBaseRule(ActionType.Move, false);
            AddBaseRule(ActionType.Switch, false);
            AddBaseRule(ActionType.Swap, false);

            CurrentCategory = new EventCategory(string.Empty);
            SpriteKey = string.Empty;
            // Must run after the base constructor, since it reads Cell and Map.
            SetLincks();
        }

        /// <summary>
        /// Each of the eight neighbours drops its link back to this cell, so nothing leads into the
        /// blocked cell. The cell above, for example, has its Down link set to -1. No links are
        /// added to bridge the gap, and this cell's own FieldLinks are left as they are.
        /// </summary>
        private void SetLincks()
        {
            var oldLink1 = Cell.FieldLinks[(int)WindowsType.LeftUp];
            var oldLink2 = Cell.FieldLinks[(int)WindowsType.Up];
            var oldLink3 = Cell.FieldLinks[(int)WindowsType.RightUp];
            var oldLink4 = Cell.FieldLinks[(int)WindowsType.Right];
            var oldLink5 = Cell.FieldLinks[(int)WindowsType.RightDown];
            var oldLink6 = Cell.FieldLinks[(int)WindowsType.Down];
            var oldLink7 = Cell.FieldLinks[(int)WindowsType.LeftDown];
            var oldLink8 = Cell.FieldLinks[(int)WindowsType.Left];
            // -1 marks a missing neighbour, so edge cells skip these steps.
            if (oldLink1 != -1)
                Map[oldLink1].FieldLinks[(int)WindowsType.RightDown] = -1;
            if (oldLink2 != -1)
                Map[oldLink2].FieldLinks[(int)WindowsType.Down] = -1;
            if (oldLink3 != -1)
                Map[oldLink3].FieldLinks[(int)WindowsType.LeftDown] = -1;
            if (oldLink4 != -1)
                Map[oldLink4].FieldLinks[(int)WindowsType.Left] = -1;
            if (oldLink5 != -1)
                Map[oldLink5].FieldLinks[(int)WindowsType.LeftUp] = -1;
            if (oldLink6 != -1)
                Map[oldLink6].FieldLinks[(int)WindowsType.Up] = -1;
            if (oldLink7 != -1)
                Map[oldLink7].FieldLinks[(int)WindowsType.RightUp] = -1;
            if (oldLink8 != -1)
                Map[oldLink8].FieldLinks[(int)WindowsType.Right] = -1;
        }

        protected override void Process()
        {
        }
    }
}
