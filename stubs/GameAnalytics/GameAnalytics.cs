// Stands in for the GameAnalytics SDK's GameAnalytics component (GameAnalyticsSDK): the events it
// is given are written to the log and sent nowhere.
using UnityEngine;

namespace GameAnalyticsSDK
{
    public class GameAnalytics : MonoBehaviour
    {
        public static void NewDesignEvent(string eventName)
        {
            Debug.Log("GameAnalytics design event: " + eventName);
        }

        public static void NewDesignEvent(string eventName, float eventValue)
        {
            Debug.Log("GameAnalytics design event: " + eventName + " = " + eventValue);
        }

        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
            Debug.Log("GameAnalytics resource event: " + flowType + " " + amount + " " + currency + " (" + itemType + ":" + itemId + ")");
        }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression)
        {
            Debug.Log("GameAnalytics progression event: " + progressionStatus + " " + progression);
        }
    }
}
