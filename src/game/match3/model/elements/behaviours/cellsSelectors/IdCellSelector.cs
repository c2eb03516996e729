/*
 * Finds a board cell from a raw config node. CellSelector stores the node and user, and subclasses
 * implement GetCell; IdCellSelector reads an "id" value and returns the map cell with that id.
 */
using assets.framework.core.repositories;

namespace Assets.game.match3.model.elements.behaviours.cellsSelectors
{
    public abstract class CellSelector
    {
        protected CellSelector(RawNode rawNode, users.User user)
        {
            InitNode = rawNode;
            User = user;
        }

        public abstract Match3Cell GetCell(Match3Map map);

        protected RawNode InitNode { get; private set; }
        public users.User User { get; private set; }
    }

    class IdCellSelector : CellSelector
    {
        public IdCellSelector(RawNode rawNode, users.User user)
            : base(rawNode, user)
        {
            // When the node has no "id", the default is 0, which selects map[0].
            Id = rawNode.GetInt("id", 0);
        }

        public int Id { get; private set; }

        public override Match3Cell GetCell(Match3Map map)
        {
            return map[Id];
        }
    }
}
