/*
 * Links model events to commands. Register records the command type and name with the command
 * manager and subscribes to the event. Each time the event fires, Callback builds a new command of
 * that type from the event's parameters and hands it to the manager to execute.
 */
using System;

using assets.framework.core.events;
using assets.framework.core.repositories;

namespace assets.framework.commands
{
    public class CommandCatcher
    {
        private readonly ICommandManager _commandManager;

        public CommandCatcher(ICommandManager commandManager)
        {
            _commandManager = commandManager;
        }

        public void Register<T>(string name, Event modelEvent, EventCategory eventCategory) where T : ICommand
        {
            _commandManager.Register(typeof(T), name);
            modelEvent.Attach(eventCategory, Callback<T>, "*CommandCatcher -> Register");
        }

        private void Callback<T>(CoreParams cp, IModelParams modelParams)
        {
            Type commandType = typeof(T);
            // T needs a public constructor taking (CoreParams, IModelParams). Without one,
            // CreateInstance throws when the event fires, not at registration.
            ICommand command = (ICommand)Activator.CreateInstance(commandType, cp, modelParams);

            _commandManager.ExecuteCommand(command);
        }
    }
}
