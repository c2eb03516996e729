using Assets.framework.social.requests.responses;

namespace Assets.framework.social.social_fb.responses
{
    public class FbShowBoxRequestResponse : IShowBoxRequestResponse
    {
        /// <summary>
        /// The request id exactly as the social network returned it.
        /// </summary>
        public string Response { get; private set; }

        public FbShowBoxRequestResponse(string response)
        {
            Response = response;
        }
    }
}
