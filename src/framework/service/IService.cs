namespace assets.framework.service
{
    using Assets.game.Components;

    /// <summary>
    /// The game server's calls: single requests, requests batched into one package, and replies
    /// that arrive from outside by request id.
    /// </summary>
    public interface IService
    {
        string Uid { get; }

        string Auth { get; }

        string BattleLoginUrl { get; }

        string LoginUrl { get; }

        void SetAuth(string uid, string auth);

        void SetNetworkChecker(NetworkChecker networkChecker);

        void SingleRequest(Request request, bool useRequestsCompression, double compensation = 0);

        void PackageRequest(Request request);

        void ReceiveResponse(string requestId, string response, string error);
    }
}
