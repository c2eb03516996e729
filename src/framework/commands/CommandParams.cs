/*
 * Event parameters carrying the raw reply message of a completed command. The message is set once,
 * at construction.
 */
using assets.framework.core.events;
using assets.framework.core.repositories;
namespace assets.framework.commands
{
    public class CommandParams : IModelParams
    {
        public CommandParams(RawNode message)
        {
            this.Message = message;
        }
        public RawNode Message { get; private set; }
    }
}
