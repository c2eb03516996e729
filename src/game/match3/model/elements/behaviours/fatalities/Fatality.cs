/*
 * Base type for effects run on a map and a list of cells. It keeps its config node, and its
 * virtual Execute does nothing until a subclass overrides it.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;

namespace Assets.game.match3.model.elements.behaviours.fatalities
{
    public class Fatality
    {
        public Fatality(RawNode rawNode)
        {
            InitNode = rawNode;
        }

        public RawNode InitNode { get; private set; }

        public virtual void Execute(Match3Map map, IList<Match3Cell> cells)
        {
        }
    }
}
