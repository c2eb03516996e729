// Stands in for the result types and callback delegates of the Facebook SDK (Facebook.Unity).
namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        string Error { get; }

        string RawResult { get; }

        bool Cancelled { get; }
    }

    /// <summary>
    /// Unlike the SDK's ILoginResult, this one has no AccessToken; the stub's log-in only sets
    /// AccessToken.CurrentAccessToken.
    /// </summary>
    public interface ILoginResult : IResult
    {
    }

    public interface IGraphResult : IResult
    {
    }

    public interface IShareResult : IResult
    {
        string PostId { get; }
    }

    public interface IAppRequestResult : IResult
    {
        string RequestID { get; }
    }

    internal sealed class Result : ILoginResult, IGraphResult, IShareResult, IAppRequestResult
    {
        public string Error { get; set; }

        public string RawResult { get; set; }

        public bool Cancelled { get; set; }

        public string PostId { get; set; }

        public string RequestID { get; set; }
    }
}
