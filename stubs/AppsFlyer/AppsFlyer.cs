// Stands in for the AppsFlyer SDK's AppsFlyer class: the settings and requests it is given are
// written to the log and sent nowhere, so no conversion data ever comes back.
using UnityEngine;

public static class AppsFlyer
{
    public static void setGCMProjectNumber(string projectNumber)
    {
        Debug.Log("AppsFlyer GCM project number: " + projectNumber);
    }

    public static void init(string devKey)
    {
        Debug.Log("AppsFlyer init: " + devKey);
    }

    public static void setAppID(string appId)
    {
        Debug.Log("AppsFlyer app id: " + appId);
    }

    public static void loadConversionData(string callbackObject, string callbackMethod, string callbackFailedMethod)
    {
        Debug.Log("AppsFlyer conversion data asked for " + callbackObject + "." + callbackMethod + " / " + callbackFailedMethod);
    }
}
