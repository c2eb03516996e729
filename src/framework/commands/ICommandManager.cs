/*
 * Declares an event-source command manager that registers command types under names and executes
 * command instances.
 */
using System;
using assets.framework.core.events;

namespace assets.framework.commands
{
    public interface ICommandManager : IEventSource
    {
        CommandEvent CommandEvent { get; }

        void ExecuteCommand(ICommand command);

        void Register(Type command, string name);
    }
}
