/*
 * Base for swap interactions built by the factory from an "interactions/..." config node. It
 * stores the id, map and configured type. Check passes only when both cells can switch, move and
 * activate and share the same dome id. Process records the two cells in Cell and CellActivator.
 * Subclasses add type tests on top of Check.
 */
using assets.framework.core.models;
using assets.framework.core.repositories;
using Assets.game.match3.model.events.modelParams;

namespace Assets.game.match3.model.elements.InteractionVariants {
    public abstract class InteractionBase : ModelBase {
        protected InteractionBase(string id, RawNode rawNode, Match3Map map) {
            Id = id;
            Map = map;
            Type = rawNode.GetString("type", string.Empty);
        }

        public string Type { get; private set; }
        protected Match3Map Map { get; private set; }
        public Match3Cell Cell { get; protected set; }
        public Match3Cell CellActivator { get; protected set; }

        public virtual bool Check(Match3Cell cell, Match3Cell cellActivator) {
            // Every condition must hold for both cells. A false result means
            // ElementBase.CheckInteraction moves on to the next interaction.
            return cell.IsCanSwitch() && cellActivator.IsCanSwitch() && cell.IsCanMove() && cellActivator.IsCanMove() &&
                   cell.CanActivate() && cellActivator.CanActivate() && cell.UnderTheDomeId == cellActivator.UnderTheDomeId;
        }

        public virtual void Process(Match3Cell cell, Match3Cell cellActivator) {
            // The two cells are stored so they can be read later, for example by interact event
            // listeners given this interaction.
            Cell = cell;
            CellActivator = cellActivator;
        }
    }
}
