// Stands in for the GameAnalytics SDK's GAProgressionStatus (GameAnalyticsSDK): how a progression
// attempt ended.
namespace GameAnalyticsSDK
{
    public enum GAProgressionStatus
    {
        Complete,
        Fail
    }
}
