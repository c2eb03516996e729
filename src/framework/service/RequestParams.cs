/*
 * Event payload carrying the response or error node that a service returned for a request.
 */
namespace assets.framework.service
{
    using assets.framework.core.events;
    using assets.framework.core.repositories;

    public class RequestParams : IModelParams
    {
        public RequestParams(RawNode message)
        {
            Message = message;
        }

        public RawNode Message {get;private set;}
    }
}
