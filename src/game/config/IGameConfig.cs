/*
 * Declares the game's startup configuration: server and content URLs, localization version, chat
 * host and port, feature flags, the authentication manager and service, reference names, and the
 * method used to load a JsonResource.
 */
using System;
using Assets.game.bundles;
using Assets.game.bundles.repositories;
using Assets.game.Components;
using Assets.game.Components.SocialAuth.Auth;
using assets.framework.service;

namespace Assets.game.config
{
	public interface IGameConfig
	{
		string AssetbundleBaseUrl { get; }
		string SupportUrl { get; }
		string RepositoryUrl { get; }
		string ResourcesImageUrl { get; }
		string LocalizationUrl { get; }
		int LocalizationVersion { get; }
		bool UseRequestsCompression { get; }
		string JabberUrl { get; }
		int JabberPort { get; }
		bool ShareButtonEnabled { get; }
		IAuthenticationManager AuthenticationManager { get; }
		IService Service { get; }
		string TransactionsReference { get; }
		string TransactionsViewReference { get; }
		string VersionsReference { get; }
		Action<JsonResource> LoadMethod { get; }
		string AnalyticsReference { get; }

		/// <summary>
		/// Receives the repositories and the network checker and returns a bool result.
		/// </summary>
		bool Init(Repositories repositories, NetworkChecker networkChecker);
	}
}
