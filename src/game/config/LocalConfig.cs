/*
 * Configures a local development run. The constructor points the asset bundle, image and
 * repository paths at the local file system, choosing them by platform and by whether the editor
 * is running. Init reads the chat, ping and support URLs from the test_urls node of version_view
 * and checks the build version. On success it backs Service with a MockService fed from the mock
 * repository, under a LocalAuthenticationManager.
 */
using System;
using Assets.game.bundles;
using Assets.game.bundles.repositories;
using Assets.game.Components;
using Assets.game.Components.SocialAuth.Auth;
using Assets.game.logger;
using assets.framework.core.repositories;
using assets.framework.service;
using UnityEngine;

namespace Assets.game.config
{
	public class LocalConfig : IGameConfig
	{
		public string AssetbundleBaseUrl { get; private set; }
		
		public string SupportUrl { get; private set; }

		public string RepositoryUrl { get; private set; }

		public string ResourcesImageUrl { get; private set; }

		public string LocalizationUrl { get; private set; }

		public int VersionGame { get; private set; }

		public int LocalizationVersion { get; private set; }
		public bool UseRatingsCompression { get; private set; }
		public bool UseRequestsCompression { get; private set; }
		public string JabberUrl { get; private set; }
		public int JabberPort { get; private set; }
		public string PingUrl { get; private set; }
		/// <summary>
		/// Unlike the iOS configs, the achievements share button is off here.
		/// </summary>
		public bool UseAchievementsShareButton { get { return false; } }
		public bool ShareButtonEnabled { get { return true; } }

		public IAuthenticationManager AuthenticationManager { get; private set; }

		public IService Service { get; private set; }

		public string TransactionsReference { get; private set; }

		public string TransactionsViewReference { get; private set; }
		public string VersionsReference { get; private set; }

		public Action<JsonResource> LoadMethod { get; private set; }

		public string AnalyticsReference { get; private set; }

		public string BattleLoginUrl { get; private set; }

		public LocalConfig(Action<JsonResource> loadMethod)
		{
			GameLogger.Enabled = true;
			
			VersionGame = 1;
			UseRatingsCompression = false;
			UseRequestsCompression = false;
			LoadMethod = loadMethod;

			AssetbundleBaseUrl = string.Empty;
			// The platform decides the asset bundle root: web players use a folder under dataPath,
			// iOS its streaming assets, Android its persistent data path, and anything else a
			// folder two levels above dataPath.
			switch (Application.platform)
			{
				case RuntimePlatform.OSXWebPlayer:
				case RuntimePlatform.WindowsWebPlayer:
					AssetbundleBaseUrl = Application.dataPath + "/match3_references/";
					break;
				case RuntimePlatform.IPhonePlayer:
					AssetbundleBaseUrl = "file://" + Application.streamingAssetsPath + "/game/";
					break;
				case RuntimePlatform.Android:
					AssetbundleBaseUrl = "file://" + Application.persistentDataPath + "/";
					break;
				default:
					AssetbundleBaseUrl = "file://" + Application.dataPath + "/../../match3_references/";
					break;
			}
			
			if (Application.isEditor)
			{
				ResourcesImageUrl = "file://" + Application.dataPath + "/../Originals/";
				RepositoryUrl = "file://" + Application.dataPath + "/StreamingAssets/";
			}
			else
			{
				ResourcesImageUrl = Application.dataPath + "/../Originals/";
				RepositoryUrl = Application.dataPath + "/StreamingAssets/";
			}
			RepositoryUrl += "webplayer/";

			TransactionsReference = "transactions";
			TransactionsViewReference = "transactions_view";
			AnalyticsReference = "analytics_ios";
			VersionsReference = "versions_ios";
		}

		/// <summary>
		/// Unlike the iOS configs, Init always reads the test_urls node and has no empty-repository
		/// branch.
		/// </summary>
		public bool Init(Repositories repositories, NetworkChecker networkChecker)
		{
			var repository = repositories.Get("version_view");
			var urlNodeResult = repository.GetNode("test_urls", '/');
			
			JabberUrl = urlNodeResult.GetString("jabber_url", string.Empty);
			JabberPort = urlNodeResult.GetInt("jabber_port", 0);
			PingUrl = urlNodeResult.GetString("ping_url", string.Empty);
			SupportUrl = urlNodeResult.GetString("support_url", string.Empty);
			
			// The network checker is initialised before the version check, so it keeps the ping
			// URL even when Init fails.
			networkChecker.Init(urlNodeResult.GetString("ping_url", string.Empty));
			
			LocalizationUrl = "file://" + Application.dataPath + "/../../match3_references/views/Localization.csv";
			LocalizationVersion = 0;
			
			// The default equals VersionGame, so an absent version key passes: a missing version
			// reads as 1 and Init continues, while a version of 2 shows the warning and returns
			// false.
			if (VersionGame != repository.GetInt("version", VersionGame))
			{
				var versionWarningGo = Resources.Load<GameObject>("Common/Build/Prefabs/UI/UIWarningView/UIWarningView");
                var instortWNDialog = NGUITools.AddChild(UIRoot.list[0].gameObject, versionWarningGo);
                var versionWarningDialogView = instortWNDialog.GetComponent<Assets.game.views.Dialogs.UIWarningDialogView>();
                versionWarningDialogView.transform.localPosition = Vector3.up * 10000f;
				versionWarningDialogView.InitView();
				return false;
			}
			// Requests go to a MockService built from the mock repository, with a
			// LocalAuthenticationManager on top of it.
			Service = new MockService(repositories.Get("mock"));
			Service.SetNetworkChecker(networkChecker);
			AuthenticationManager = new LocalAuthenticationManager(Service);
			return true;
		}
	}
}
