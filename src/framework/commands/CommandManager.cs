/*
 * Runs commands and reports their outcome. ExecuteCommand wraps each command in a new
 * RequestSender with the service and user, subscribes to its complete and error events, and sends
 * it. On completion the manager raises CommandEvent.complete with the reply message and
 * unsubscribes from that sender. On error it raises CommandEvent.error with the parameters it
 * received. Register fills a type-to-name table that Get reads.
 */
using System;
using System.Collections.Generic;

using assets.framework.models.users;
using assets.framework.service;
using assets.framework.core.events;
using assets.framework.core.models;
using assets.framework.core.repositories;

namespace assets.framework.commands
{
    public class CommandManager : ModelBase, ICommandManager
    {
        #region Events
        public CommandEvent CommandEvent { get; private set; }
        #endregion Events

        private readonly IService _service;
        private readonly IUser _user;
        private readonly Dictionary<Type, string> _classes = new Dictionary<Type, string>();

        public CommandManager(IService service, IUser user)
        {
            CommandEvent = new CommandEvent();
            _user = user;
            _service = service;
        }


        public void ExecuteCommand(ICommand command)
        { 
            RequestSender rs = new RequestSender(command, this, _service, _user);
            rs.Event.Attach(rs.RequestEvent.complete, OnComplete, "*CommandManager -> Send");
            rs.Event.Attach(rs.RequestEvent.error, OnError, "*CommandManager -> Send");
            rs.Send();
        }

        private void  OnComplete(CoreParams cp, IModelParams modelParams)
        {
            // The sender is taken from the event's call stack because this one handler serves
            // every sender that ExecuteCommand creates.
            RequestSender rs = cp.stack.GetSelf<RequestSender>();
            RequestParams rsp = (RequestParams)modelParams;
            Complete(rs, rsp.Message);
        }

        protected void Complete(RequestSender requestSender, RawNode message)
        {
            Event.Call(CommandEvent.complete, this, new CommandParams(message), _user);
            requestSender.Event.Detach(requestSender.RequestEvent.complete, OnComplete);
            requestSender.Event.Detach(requestSender.RequestEvent.error, OnError);
            requestSender = null;
        }
        private void OnError(CoreParams cp, IModelParams modelParams)
        {
            Event.Call(CommandEvent.error, this, modelParams, _user);
        }

        public void Register(Type command, string name)
        {
            // Dictionary.Add throws if the same command type is registered twice.
            _classes.Add(command, name);
        }
        public string Get(ICommand command)
        {
            // Throws KeyNotFoundException for a command type that was never registered.
            return _classes[command.GetType()];
        }
    }
}
