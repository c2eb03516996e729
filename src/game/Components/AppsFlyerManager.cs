/*
 * Starts AppsFlyer tracking with the GCM project number, dev key and app ID, then requests
 * conversion data, which is delivered to the named methods on AppsFlyerTrackerCallbacks.
 */
using UnityEngine;

namespace Assets.game.Components
{
    public class AppsFlyerManager
    {
        public void Init()
        {
            AppsFlyer.setGCMProjectNumber("YOUR_GCM_PROJECT_NUMBER");
            AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY");
            AppsFlyer.setAppID("YOUR_APP_ID");
            AppsFlyer.loadConversionData("AppsFlyerTrackerCallbacks", "didReceiveConversionData", "didReceiveConversionDataWithError");
        }
    }
}
