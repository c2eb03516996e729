/*
 * Wraps a Match3MapActionsRecord, the iteration record payload, as a read-only property.
 */
using assets.framework.core.events;

namespace Assets.game.match3.model.events.modelParams
{
    class IterationsRecordParams : IModelParams
    {
        public Match3MapActionsRecord IterationsRecord { get; private set; }

        public IterationsRecordParams(Match3MapActionsRecord record)
        {
            IterationsRecord = record;
        }
    }
}
