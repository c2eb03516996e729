/*
 * Central holder of game state and services. The constructor stores the injected player,
 * repositories, views, service, users, ratings and config. It then creates the display, tutorial,
 * social post, analytics, social and payment managers, passing itself to those that take it. It
 * also finds the scene's Audio object for sound and initializes the iOS notification singleton.
 * Dispose tears down only the social services and the display.
 */
using System;
using Assets.framework.models.ratings;
using Assets.game.bundles.repositories;
using Assets.game.Components;
using Assets.game.Components.IosNotifications;
using Assets.game.Components.Payments;
using Assets.game.Components.SocialAuth;
using Assets.game.config;
using Assets.game.modelsView;
using Assets.game.modelsView.tutorials;
using Assets.game.stateManager.display;
using assets.framework.service;
using UnityEngine;
using Assets.game.Components.SocialAuth.Auth;

namespace Assets.game.stateManager
{
	public class StateManager : IDisposable
	{
		public const float FieldCellSize = 140f;

		public StateManager(Player player, Repositories repositories, AllViews allViews, IService service, AllUsers allUsers, Ratings ratings, IGameConfig config)
		{
			// Because this property is static, each new StateManager overwrites the shared value;
			// the integer Range returns 10 through 999.
			IntRandom = UnityEngine.Random.Range(10, 1000);

			Player = player;
			Repositories = repositories;
			Views = allViews;
			Service = service;
			AllUsers = allUsers;
			Ratings = ratings;
			Config = config;

			// These managers receive this while the constructor is still running. Properties
			// assigned later, such as SoundManager or PaymentsManager, are still null if they are
			// read during construction.
			Display = new DisplayManager(this);
			TutorialDirector = new TutorialDirector(this);
			SocialPostManager = new SocialPostManager(this);

			// Requires a GameObject named Audio with a SoundManagerCustom component in the scene;
			// otherwise Find returns null and this line throws.
			SoundManager = GameObject.Find("Audio").GetComponent<SoundManagerCustom>();
			SoundManager.Init(this);

			IosNotificationsManager.Instance.Init(this);

			AppsFlyerManager = new AppsFlyerManager();
			AppsFlyerManager.Init();

			GameAnalyticsManager = new GameAnalyticsManager(this);

			SocialServices = new SocialServices();

			PaymentsManager = new PaymentsManager();
			PaymentsManager.Init(this);
		}

		public void SetRaitings(Ratings ratings)
		{
			this.Ratings = ratings;
		}

		public Player Player { get; private set; }
		public Repositories Repositories { get; private set; }
		public DisplayManager Display { get; private set; }
		public AllViews Views { get; private set; }
		public IService Service { get; private set; }

		public AuthenticationManager AuthenticationManager { get; private set; }

		public AllUsers AllUsers { get; private set; }

		public Ratings Ratings { get; private set; }

		public SoundManagerCustom SoundManager { get; private set; }
		public TutorialDirector TutorialDirector { get; private set; }
		public SocialPostManager SocialPostManager { get; private set; }
		public AppsFlyerManager AppsFlyerManager { get; private set; }
		public GameAnalyticsManager GameAnalyticsManager { get; private set; }
		public IGameConfig Config { get; private set; }

		public static int IntRandom { get; private set; }

		public SocialServices SocialServices { get; private set; }

		public PaymentsManager PaymentsManager { get; private set; }

		public void Dispose()
		{
			if (SocialServices != null)
				SocialServices.Destroy();
			// Nulling each reference after teardown makes a second Dispose call skip both blocks.
			SocialServices = null;

			if(Display != null)
				Display.Dispose();
			Display = null;
		}
	}
}
