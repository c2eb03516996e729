using System.Collections.Generic;
using assets.framework.core.events;
using Assets.game.match3.model.elements;

namespace Assets.game.match3.model.events.modelParams
{
    /// <summary>
    /// Carries the element lists from before and after a rebuild, plus a flag saying whether a
    /// booster caused it.
    /// </summary>
    public class RebuildParams : IModelParams
    {
        public List<ElementBase> OldRecord { get; private set; }
        public List<ElementBase> NewRecord { get; private set; }
        /// <summary>
        /// FromBooster is false unless a caller sets it after construction.
        /// </summary>
        public bool FromBooster { get; set; }

        /// <summary>
        /// Both lists are stored by reference, not copied, so the caller and the handlers share the
        /// same list objects.
        /// </summary>
        public RebuildParams(List<ElementBase> oldRecord, List<ElementBase> newRecord)
        {
            OldRecord = oldRecord;
            NewRecord = newRecord;
        }
    }
}
