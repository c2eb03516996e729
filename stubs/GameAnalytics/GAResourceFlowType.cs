// Stands in for the GameAnalytics SDK's GAResourceFlowType (GameAnalyticsSDK): whether a resource
// event gains (Source) or spends (Sink) the currency.
namespace GameAnalyticsSDK
{
    public enum GAResourceFlowType
    {
        Source,
        Sink
    }
}
