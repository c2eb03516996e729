/*
 * Drives the game's per-frame work from a single MonoBehaviour. Awake makes sure a GameAnalytics
 * object exists, sets up a timer for ProgressChecker and WebResource, and starts loading the
 * primary resource, which calls SetComplete when done. SyncCaller queues and the Timer run in
 * every phase from the start. LoopBehaviour callbacks are held back until SetComplete has been
 * called. On destroy and on quit it frees resources with zero references and logs what is still
 * loaded.
 */
namespace Assets.game
{
    using System;

    using Assets.game.behaviours;
    using Assets.game.bundles;
    using Assets.game.logger;
    using Assets.preloader;

    using GameAnalyticsSDK;

    using UnityEngine;

    public class GameLoop : MonoBehaviour
    {
        private Timer _processTimer;

        private bool _complete;

        private AppInitialization _appInitialization;

        public void SetComplete()
        {
            this._complete = true;
        }

        private void Awake()
        {
            // Creates the GameAnalytics object from the "GA/GameAnalytics" prefab only if none
            // exists, names it so later lookups find it, and keeps it across scene loads.
            var gameAnalyticsGameObject = GameObject.Find("GameAnalytics");
            if (gameAnalyticsGameObject == null)
            {
                gameAnalyticsGameObject = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("GA/GameAnalytics"));
                gameAnalyticsGameObject.name = "GameAnalytics";
                UnityEngine.Object.DontDestroyOnLoad(gameAnalyticsGameObject);
            }

            // The timer is created before loading starts, so polling through Process runs while
            // the primary resource loads.
            this._processTimer = new Timer(0.05f, this.Process);
            this._appInitialization = new AppInitialization(this);
            this._appInitialization.LoadPrimaryResource(this.SetComplete);
        }

        private void Process()
        {
            ProgressChecker.Process();
            WebResource.Process();
        }

        private void FixedUpdate()
        {
            SyncCaller.Process(SyncCallerLoop.FixedUpdate);
            if (!this._complete)
            {
                return;
            }

            LoopBehaviour.CallFixedUpdate();
        }

        private void Update()
        {
            SyncCaller.Process(SyncCallerLoop.Update);
            // Timer.Process runs before the completion check, so timers keep ticking during
            // loading.
            Timer.Process();
            if (!this._complete)
            {
                return;
            }

            LoopBehaviour.CallUpdate();
        }

        private void LateUpdate()
        {
            SyncCaller.Process(SyncCallerLoop.LateUpdate);
            if (!this._complete)
            {
                return;
            }

            LoopBehaviour.CallLateUpdate();
        }

        private void OnDestroy()
        {
            if (this._appInitialization != null)
            {
                this._appInitialization.Dispose();
            }

            WWWLoader.UnloadAllResourceWithZeroReference();
            if (this._processTimer != null)
            {
                this._processTimer.Dispose();
            }

            GameLogger.Log("****** РЕСУРСОВ ОСТАЛОСЬ ******");
            WWWLoader.ShowLoadedResources();
        }

        /// <summary>
        /// Unlike OnDestroy, this does no null check on the process timer, so it expects Awake to
        /// have run.
        /// </summary>
        private void OnApplicationQuit()
        {
            WWWLoader.UnloadAllResourceWithZeroReference();
            this._processTimer.Dispose();
            GameLogger.Log("****** РЕСУРСОВ ОСТАЛОСЬ ******");
            WWWLoader.ShowLoadedResources();
        }
    }
}
