/*
 * Turns a cell into a gap that pieces pass over. Like BlockedCell it turns off every action and
 * has an empty sprite and category, but its link rewiring joins the straight neighbours across the
 * gap while only the diagonal ones are cut. Moves through this cell's position skip straight to
 * the cell beyond it.
 */
using Assets.game.match3.model.elements.behaviours.simple;
using assets.framework.core.events;
using Assets.game.match3.model.events.modelParams;

using assets.framework.core.repositories;
using Assets.game.match3.model.events;

namespace Assets.game.match3.model.elements.behaviours.other
{
    public class EmptyCell : ElementBase
    {
        public EmptyCell(string id,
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
        /// Straight neighbours are joined to each other: the cell above gets the cell below as its
        /// Down link, and the same goes for left and right. Diagonal neighbours lose their link to
        /// this cell. Where the opposite neighbour is missing, the link becomes -1.
        /// </summary>
        private void SetLincks()
        {
            var oldLink1 = Cell.FieldLinks[(int) WindowsType.LeftUp];
            var oldLink2 = Cell.FieldLinks[(int) WindowsType.Up];
            var oldLink3 = Cell.FieldLinks[(int) WindowsType.RightUp];
            var oldLink4 = Cell.FieldLinks[(int) WindowsType.Right];
            var oldLink5 = Cell.FieldLinks[(int) WindowsType.RightDown];
            var oldLink6 = Cell.FieldLinks[(int) WindowsType.Down];
            var oldLink7 = Cell.FieldLinks[(int) WindowsType.LeftDown];
            var oldLink8 = Cell.FieldLinks[(int) WindowsType.Left];
            if (oldLink1 != -1)
                Map[oldLink1].FieldLinks[(int) WindowsType.RightDown] = -1;
            if (oldLink2 != -1)
                Map[oldLink2].FieldLinks[(int) WindowsType.Down] = oldLink6 != -1 ? Map[oldLink6].Id : -1;
            if (oldLink3 != -1)
                Map[oldLink3].FieldLinks[(int) WindowsType.LeftDown] = -1;
            if (oldLink4 != -1)
                Map[oldLink4].FieldLinks[(int) WindowsType.Left] = oldLink8 != -1 ? Map[oldLink8].Id : -1;
            if (oldLink5 != -1)
                Map[oldLink5].FieldLinks[(int) WindowsType.LeftUp] = -1;
            if (oldLink6 != -1)
                Map[oldLink6].FieldLinks[(int) WindowsType.Up] = oldLink2 != -1 ? Map[oldLink2].Id : -1;
            if (oldLink7 != -1)
                Map[oldLink7].FieldLinks[(int) WindowsType.RightUp] = -1;
            if (oldLink8 != -1)
                Map[oldLink8].FieldLinks[(int) WindowsType.Right] = oldLink4 != -1 ? Map[oldLink4].Id : -1;
        }

        protected override void Process()
        {
        }
    }
}
