/*
 * A Fatality whose Execute does nothing, for cases where no effect should be applied to the given
 * cells.
 */
using System.Collections.Generic;
using assets.framework.core.events;
using Assets.game.match3.model.events.modelParams;

using assets.framework.core.repositories;

namespace Assets.game.match3.model.elements.behaviours.fatalities
{
    public class EmptyFatality : Fatality
    {
        public EmptyFatality(RawNode rawNode) : base(rawNode)
        {
        }

        public override void Execute(Match3Map map, IList<Match3Cell> cells)
        {
        }
    }
}
