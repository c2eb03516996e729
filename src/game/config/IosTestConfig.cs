/*
 * Supplies the iOS test build configuration, with logging on and VersionGame 5. The constructor
 * fills the URLs from static defaults and sets fixed reference names. Init selects the test or
 * prod URL set from version_view by matching VersionGame and stores the chosen URLs back into the
 * statics. If the selected server differs from _serverId, Init resets the factories, reloads the
 * first scene and returns false. Service and AuthenticationManager exist only after Init returns
 * true.
 */
using System;
using Assets.game.bundles;
using Assets.game.bundles.repositories;
using Assets.game.Components;
using Assets.game.Components.SocialAuth.Auth;
using Assets.game.logger;
using assets.framework.core.factories;
using assets.framework.core.repositories;
using assets.framework.service;
using UnityEngine;

namespace Assets.game.config
{
	public class IosTestConfig : IGameConfig
	{
		/// <summary>
		/// These defaults apply before Init runs; Init replaces them with the downloaded URLs, and
		/// a config built after a reload picks those up in its constructor.
		/// </summary>
		public static string StaticServerUrl = "http://203.0.113.10/totem_rush/main";
		public static string StaticAssetbundleBaseUrl = "http://203.0.113.10/totem_rush/static/";
		public static string StaticRepositoryUrl = "http://203.0.113.10/totem_rush/static/";
		public static string StaticResourcesImageUrl = "https://images-cdn.example/match3_test/";
		public static string StaticBattleLoginUrl = "http://203.0.113.10/totem_rush/login/";
		
		public string ServerUrl { get; private set; }
		public string AssetbundleBaseUrl { get; private set; }
		public string SupportUrl { get; private set; }
		public string RepositoryUrl { get; private set; }
		public string ResourcesImageUrl { get; private set; }
		public string LocalizationUrl { get; private set; }
		public string BattleLoginUrl { get; private set; }
		public string JabberUrl { get; private set; }
		public int JabberPort { get; private set; }
		public string PingUrl { get; private set; }
		public int VersionGame { get; private set; }
		public int LocalizationVersion { get; private set; }
		public bool UseRatingsCompression { get; private set; }
		public bool UseRequestsCompression { get; private set; }
		public bool UseAchievementsShareButton { get { return true; } }
		public bool ShareButtonEnabled { get { return true; } }
		public IAuthenticationManager AuthenticationManager { get; private set; }
		public IService Service { get; private set; }
		public string TransactionsReference { get; private set; }
		public string TransactionsViewReference { get; private set; }
		public string VersionsReference { get; private set; }
		public Action<JsonResource> LoadMethod { get; private set; }
		public string AnalyticsReference { get; private set; }

		/// <summary>
		/// Kept per instance and starting at test, so a new instance whose Init matches
		/// version_prod always sets shouldReloadApp, while a version_test match proceeds without a
		/// reload.
		/// </summary>
		private string _serverId = "test";
		
		public IosTestConfig(Action<JsonResource> loadMethod)
		{
			GameLogger.Enabled = true;

			// This build's number, matched against version_test first and version_prod second in
			// Init.
			VersionGame = 5;
			UseRatingsCompression = true;
			UseRequestsCompression = true;
			LoadMethod = loadMethod;

			ServerUrl = StaticServerUrl;
			AssetbundleBaseUrl = StaticAssetbundleBaseUrl;
			RepositoryUrl = StaticRepositoryUrl;
			ResourcesImageUrl = StaticResourcesImageUrl;
			BattleLoginUrl = StaticBattleLoginUrl;
			SupportUrl = "http://support.example?game=4&id_player=";

			TransactionsReference = "transactions";
			TransactionsViewReference = "transactions_view";
			AnalyticsReference = "analytics_ios";
			VersionsReference = "versions_ios";
		}

		public bool Init(Repositories repositories, NetworkChecker networkChecker)
		{
			// An empty repository set means version_view cannot be read, so the connection error
			// is shown and false is returned.
			if (repositories.IsEmpty())
			{
				networkChecker.ShowErrorConnection();
				return false;
			}
            const string serverNameTest = "test";
            const string serverNameProd = "prod";
            
            var repository = repositories.Get("version_view");

            // Absent keys give 0, which is never VersionGame 5, so a missing entry leads to the
            // warning path.
            var versionTest = repository.GetInt("version_test", 0);
            var versionProd = repository.GetInt("version_prod", 0);

            RawNode urlNodeResult;
            var shouldReloadApp = false;
            // For example, version_test 5 and version_prod 4 pick test_urls; version_test 6 and
            // version_prod 5 pick prod_urls; if both are 5, test_urls is still picked because test
            // is checked first.
            if (VersionGame == versionTest)
            {
                urlNodeResult = repository.GetNode("test_urls", '/');
                
                if (_serverId != serverNameTest)
                {
                    shouldReloadApp = true;
                }
                _serverId = serverNameTest;
            }
            else if (VersionGame == versionProd)
            {
                urlNodeResult = repository.GetNode("prod_urls", '/');
                
                if (_serverId != serverNameProd)
                {
                    shouldReloadApp = true;
                }
                _serverId = serverNameProd;
            }
            else
            {
                // Neither version matches, so a warning dialog is attached to the first UIRoot and
                // Init fails without building a service.
                var versionWarningGo = Resources.Load<GameObject>("Common/Build/Prefabs/UI/UIWarningView/UIWarningView");
                var instortWNDialog = NGUITools.AddChild(UIRoot.list[0].gameObject, versionWarningGo);
                var versionWarningDialogView = instortWNDialog.GetComponent<Assets.game.views.Dialogs.UIWarningDialogView>();
                versionWarningDialogView.transform.localPosition = Vector3.up * 10000f;
                versionWarningDialogView.InitView();
                return false;
            }
            
          
            // These are stored into the statics ahead of the reload check so a reloaded scene
            // keeps them; absent keys yield empty strings or 0.
            StaticServerUrl = urlNodeResult.GetString("server_url", string.Empty);
            StaticAssetbundleBaseUrl = urlNodeResult.GetString("assetbundle_url", string.Empty);
            StaticRepositoryUrl = urlNodeResult.GetString("repository_url", string.Empty);
            StaticResourcesImageUrl = urlNodeResult.GetString("resources_image_url", string.Empty);
            StaticBattleLoginUrl = urlNodeResult.GetString("battle_login_url", string.Empty);
            LocalizationUrl = urlNodeResult.GetString("localization_url", string.Empty);
            LocalizationVersion = urlNodeResult.GetInt("localization_version", 0);
            JabberUrl = urlNodeResult.GetString("jabber_url", string.Empty);
            JabberPort = urlNodeResult.GetInt("jabber_port", 0);
            PingUrl = urlNodeResult.GetString("ping_url", string.Empty);
            SupportUrl = urlNodeResult.GetString("support_url", string.Empty);
            
            // The ping URL reaches the network checker on every path past the version check,
            // including the reload.
            networkChecker.Init(urlNodeResult.GetString("ping_url", string.Empty));
            
            if (shouldReloadApp)
            {
                // Factory state is reset before scene 0 loads again, and the false result stops
                // the caller from using this instance.
                FactoryManager.ResetInstance();
                Application.LoadLevel(0);
                return false;
            }
            
            // ServerUrl and BattleLoginUrl take the new static values and configure WebService,
            // which gets the server URL as a one-element array.
            ServerUrl = StaticServerUrl;
            BattleLoginUrl = StaticBattleLoginUrl;
            Service = new WebService(new []{ ServerUrl }, BattleLoginUrl);
			Service.SetNetworkChecker(networkChecker);
			AuthenticationManager = new AuthenticationManager(Service);
			return true;
		}
	}
}
