/*
 * Turns one command into a service request, named by the command manager and carrying the
 * command's Value. The service's reply is republished as a RequestEvent complete or error event,
 * with the reply node in RequestParams.
 */
namespace assets.framework.service
{
    using assets.framework.commands;
    using assets.framework.core.models;
    using assets.framework.core.repositories;
    using assets.framework.models.users;

    public class RequestSender : ModelBase
    {
        readonly ICommand _command;

        readonly CommandManager _commandManager;

        readonly IService _service;

        readonly IUser _user;

        public RequestSender(ICommand command, CommandManager commandManager, IService service, IUser user)
        {
            _command = command;
            _commandManager = commandManager;
            _service = service;
            _user = user;

            RequestEvent = new RequestEvent();
        }

        public RequestEvent RequestEvent { get; private set; }

        public void Send()
        {
            // Each Send builds a new Request. With MockService the complete event fires before
            // Send returns, so listeners must be attached first.
            _service.PackageRequest(new Request(_commandManager.Get(_command), _command.Value, OnComplete, OnError));
        }

        void OnComplete(RawNode rawNode)
        {
            Event.Call(RequestEvent.complete, this, new RequestParams(rawNode), _user);
        }

        void OnError(RawNode rawNode)
        {
            Event.Call(RequestEvent.error, this, new RequestParams(rawNode), _user);
        }
    }
}
