/*
 * Runs application start-up, from the first reference-data download to the first screen, as a
 * chain of callbacks and one coroutine. LoadPrimaryResource loads the reference data into
 * _repositories and completes a placeholder in a progress checker, which leads to
 * OnFinalInitialization and Run. Run registers the model factories, initialises the config and,
 * when a localization version is set, waits for the localization CSV before SocialInit.
 * Authentication then leads to ratings, the player "get" request and LoadCoroutine, which builds
 * the game state over several frames and picks the bundles to load. RunGame then applies the
 * language and opens the first screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using assets.framework.commands;
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.models.randoms;
using Assets.framework.models.converters;
using Assets.framework.models.map;
using Assets.framework.models.quests;
using Assets.framework.models.quests.triggers;
using Assets.framework.models.ratings;
using fastJSON;
using GameAnalyticsSDK;

using Assets.AssetLib;
using Assets.game;
using Assets.game.bundles;
using Assets.game.bundles.composite;
using Assets.game.bundles.repositories;
using Assets.game.bundles.simple;
using Assets.game.commands.achievements;
using Assets.game.commands.actions;
using Assets.game.commands.balloon;
using Assets.game.commands.buildings;
using Assets.game.commands.cells;
using Assets.game.commands.converters;
using Assets.game.commands.heroes;
using Assets.game.commands.presents;
using Assets.game.commands.pvp;
using Assets.game.commands.settings;
using Assets.game.commands.social_connect;
using Assets.game.commands.transactions;
using Assets.game.commands.zones.battles;
using Assets.game.Components;
using Assets.game.Components.SocialAuth;
using Assets.game.Components.SocialAuth.Auth;
using Assets.game.config;
using Assets.game.logger;
using Assets.game.match3.model.boosters;
using Assets.game.match3.model.elements;
using Assets.game.match3.model.elements.behaviours.bonus;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.elements.behaviours.cellsSelectors;
using Assets.game.match3.model.elements.behaviours.fatalities;
using Assets.game.match3.model.elements.behaviours.other;
using Assets.game.match3.model.elements.behaviours.simple;
using Assets.game.match3.model.elements.behaviours.trigger;
using Assets.game.match3.model.elements.effects;
using Assets.game.match3.model.elements.InteractionVariants;
using Assets.game.modelsView;
using Assets.game.modelsView.heroes;
using Assets.game.models.tasks;
using Assets.game.models.tasks.behaviours;
using Assets.game.stateManager;
using Assets.game.views;
using Assets.game.views.Prices;
using Assets.game.views.Prices.SetAmount;
using Assets.game.views.Prices.ShopPrices;
using Assets.game.views.requirements.requirementStrings;
using Assets.game.views.rewards;
using Assets.game.views.rewards.results;
using Assets.game.views.triggers;
using Assets.game.views.triggers.associations;

using Coroutine = UnityEngine.Coroutine;

namespace Assets.preloader
{

	/// <summary>
	/// Not a MonoBehaviour: coroutines run on the behaviour passed to the constructor, and deferred
	/// steps run in Timer callbacks. Most fields are filled in stages, each by the step that
	/// creates it. A method later in the chain depends on the earlier steps having set theirs, so
	/// the calls must keep this order: LoadPrimaryResource, then the reference loader,
	/// OnFinalInitialization, Run, SocialInit, OnSocialInitSuccess, OnRatingsLoaded, LoadCoroutine,
	/// OnMainResourcesLoaded and RunGame.
	/// </summary>
	internal class AppInitialization : IDisposable
	{
		/// <summary>
		/// Host for LoadCoroutine. OnPlayerLoadComplete calls StartCoroutine on it because this
		/// class cannot run coroutines itself.
		/// </summary>
		private readonly MonoBehaviour _gameLoopBehaviour;
		/// <summary>
		/// Replaced by a new IosConfig on every LoadPrimaryResource call. Every later stage reads
		/// URLs, flags, the service and the authentication manager from it, so no other stage may
		/// run before LoadPrimaryResource.
		/// </summary>
		private IGameConfig _config = null;

		/// <summary>
		/// Both are created in OnSocialInitSuccess and handed to the StateManager in LoadCoroutine.
		/// _ratings also receives the command manager through EnableReloading.
		/// </summary>
		private AllUsers _allUsers;
		private Ratings _ratings;

		/// <summary>
		/// Assigned only in LoadCoroutine. RunGame, ShowMainScreen and OnPackageRequestError use it
		/// without a null check, so they rely on that step having run. OnPlayerLoadCompleteError
		/// and Dispose do check it.
		/// </summary>
		private StateManager _stateManager;

		/// <summary>
		/// Placeholder item in _mainChecker. The reference loaders call ForceComplete on it only
		/// after assigning _repositories, so the checker cannot finish before the repositories
		/// exist. OnFinalInitialization replaces it with a fresh one.
		/// </summary>
		private Fake _fakeComplete;
		/// <summary>
		/// Non-null while a reference load is pending. LoadPrimaryResource starts a load only when
		/// it is null, and OnFinalInitialization clears it.
		/// </summary>
		private ProgressChecker _mainChecker;

		/// <summary>
		/// Reference data built by LoadReferencesRemote or LoadReferencesLocal. It is read by
		/// _config.Init, Player, AllViews and StateManager, and AssetManager.Setup reads its
		/// "bundles" entry.
		/// </summary>
		private Repositories _repositories;
		private UiDialogScreenView _dialogScreen;
		/// <summary>
		/// Guard flag: RunGame goes on only on its first call for this instance.
		/// </summary>
		private bool _isGameRun;
		/// <summary>
		/// Polling timer for the localization download. It is kept apart from _timers because its
		/// callback disposes it and nulls this field on success. Dispose handles it only if it is
		/// still set.
		/// </summary>
		private Timer _wwwTimer;
		/// <summary>
		/// Timers created by Run. Dispose disposes each one and clears the list.
		/// </summary>
		private List<Timer> _timers;
		/// <summary>
		/// Found in the scene during Run. Every use is null-checked, so if the component is absent
		/// only the progress updates are lost. Each IncInitedProgress call marks one more finished
		/// start-up step.
		/// </summary>
		private BundlesLoader _bundlesLoader;
		/// <summary>
		/// Created in LoadPrimaryResource and handed to _config.Init. It also shows the connection
		/// error when the player data fails to load before a state manager exists.
		/// </summary>
		private NetworkChecker _networkChecker;
		/// <summary>
		/// Localization download started in Run and read by the polling timer.
		/// </summary>
		private WWW _localizationWww;

		/// <summary>
		/// Sets up only what LoadPrimaryResource needs beforehand: the placeholder, the timer list
		/// and the coroutine host. No loading starts here.
		/// </summary>
		public AppInitialization(MonoBehaviour gameLoopBehaviour)
		{
			_fakeComplete = new Fake();
			_timers = new List<Timer>();
			_gameLoopBehaviour = gameLoopBehaviour;
		}

		/// <summary>
		/// Called from OnFinalInitialization once _repositories is set. Only the analytics event is
		/// sent at once; everything else waits for a timer created with a delay of 1. It needs
		/// _config to have been created by LoadPrimaryResource.
		/// </summary>
		public void Run()
		{
			GameAnalytics.NewDesignEvent("Load:Started");

			// When the launcher fires, the factories are registered first, then the scene's
			// BundlesLoader is looked up, then _config.Init receives the repositories. If Init
			// returns false, nothing further happens on this path and SocialInit is not reached
			// from here.
			var timerLauncher = Timer.Create(1, delegate ()
			{
				// Runs first so that every model and view variant is registered before
				// _config.Init and every later stage.
				Factories();

				// GameObject.Find returns null when no active object has this name, and
				// GetComponent would then throw. The scene must therefore contain an active object
				// named BundlesLoader.
				var loader = GameObject.Find("BundlesLoader");
				_bundlesLoader = loader.GetComponent<BundlesLoader>();

				// Init receives the repositories and the network checker. A false result ends
				// start-up on this path, and nothing here retries it.
				if (_config.Init(_repositories, _networkChecker))
				{
					// A LocalizationVersion of 0 skips the download and calls SocialInit directly.
					if (_config.LocalizationVersion != 0)
					{
						// A Unity WWW starts downloading when it is constructed; the timer below
						// only checks on it.
						_localizationWww = new WWW(_config.LocalizationUrl);
						// Each time this callback runs it checks the download. Once the download
						// has finished without an error, the callback disposes its own timer and
						// nulls the field, so Dispose will not dispose that timer a second time.
						_wwwTimer = Timer.Create(0.1F, delegate ()
						{
							// Both conditions are needed because isDone is also true after a
							// failed download, and in that case error is set.
							if (_localizationWww.isDone && string.IsNullOrEmpty(_localizationWww.error))
							{
								if (_wwwTimer != null)
								{
									_wwwTimer.Dispose();
								}

								_wwwTimer = null;
								// SocialInit is subscribed before LoadCSV, so an onLocalize event
								// raised while the CSV loads is not missed. SocialInit then
								// removes itself.
								Localization.onLocalize += SocialInit;
								// The downloaded bytes are handed to Localization as CSV data.
								Localization.LoadCSV(_localizationWww.bytes);
							}
						}, false);
					}
					else
					{
						// No download is needed, so the next stage starts at once, still inside
						// the launcher callback.
						SocialInit();
					}
				}
			}, true);
			// Kept in the list so that Dispose can stop the launcher if the instance is disposed
			// before it fires.
			_timers.Add(timerLauncher);
		}


		/// <summary>
		/// Reached either through onLocalize or directly from Run. The _isInited flag lets only the
		/// first call through, and removing the handler keeps later onLocalize events away from
		/// this method.
		/// </summary>
		private void SocialInit()
		{
			if (_isInited) return;

			_isInited = true;
			Localization.onLocalize -= SocialInit;

			var facebook = _config.AuthenticationManager;
			// The handler is attached before GetAuthData, so a result delivered during that call
			// is still received.
			facebook.OnGetAuthData += OnSocialInitSuccess;
			_config.AuthenticationManager.GetAuthData();
		}

		/// <summary>
		/// Chooses the UI language. A saved "language" setting wins. Otherwise the system language
		/// is matched case-insensitively against Localization.knownLanguages, with the first known
		/// language as fallback, and the result is saved. Example: nothing saved, system language
		/// Russian, known list "English","Russian": "russian" matches "Russian", which is saved and
		/// applied as "RUSSIAN". With system language Japanese there is no match, so "English" is
		/// used as "ENGLISH". When nothing is saved, knownLanguages must not be empty, or the index
		/// throws.
		/// </summary>
		private void SetLanguage()
		{
			// With an empty default, a missing setting takes the same path as an empty one.
			string language = _stateManager.Player.Settings.GetString("language", string.Empty);

			if (String.IsNullOrEmpty(language))
			{
				language = Localization.knownLanguages[0];

				List<string> knownLanguages = new List<string>(Localization.knownLanguages);
				// Gives the enum name, such as "English" or "ChineseSimplified", in lower case. A
				// known language matches only if its name equals that enum name, ignoring case.
				string systemLanguage = Application.systemLanguage.ToString().ToLower();
				foreach (string global in knownLanguages)
				{
					if (global.ToLower() != systemLanguage) continue;

					language = global;
					// The first match wins. If nothing matches, the fallback set above stays.
					break;
				}

				// The value is saved in upper case, so on the next start the saved branch is taken
				// and the loop is skipped.
				_stateManager.Player.Settings.SetValue("language", language.ToUpper());
			}

			// Applied in upper case on both branches, so a saved value that is not upper case is
			// still applied in upper case.
			Localization.language = language.ToUpper();
		}

		/***************************************************************************************************
		 * Social network block
		 ***************************************************************************************************/
		private bool _isInited;

		/// <summary>
		/// Handler for the authentication manager's OnGetAuthData. The uid is only logged;
		/// LoadCoroutine identifies the player by the service's Uid. It creates AllUsers and
		/// Ratings and starts the ratings load unless Ratings already reports itself loaded. When
		/// IsLoaded is already true, this method neither calls Load nor moves on by itself. The
		/// chain continues only through OnRatingsLoaded, which is given to Ratings as its callback.
		/// </summary>
		private void OnSocialInitSuccess(string uid, string auth)
		{
			if (_bundlesLoader != null)
			{
				// One progress step for authentication. A second one follows when the ratings load
				// is started.
				_bundlesLoader.IncInitedProgress();
			}

			GameLogger.Log("Social init success; Response: Uid -> " + uid);

			// AllUsers and Ratings share the config's service. Ratings also takes the compression
			// flag and OnRatingsLoaded as its completion callback.
			_allUsers = new AllUsers(_config.Service);
			_ratings = new Ratings(_config.Service, _config.UseRequestsCompression, OnRatingsLoaded);

			if (!_ratings.IsLoaded)
			{
				if (_bundlesLoader != null)
				{
					_bundlesLoader.IncInitedProgress();
				}

				_ratings.Load();
			}
		}

		/// <summary>
		/// Requests the player's data with a "get" request. Success leads to OnPlayerLoadComplete
		/// and failure to OnPlayerLoadCompleteError. Compression follows the same config flag as
		/// the ratings.
		/// </summary>
		private void OnRatingsLoaded()
		{
			GameLogger.Log("OnRatingsLoaded");

			if (_bundlesLoader != null)
			{
				_bundlesLoader.IncInitedProgress();
			}

			// The only payload is "ts", the current Unix time at the moment of the request.
			var gData = new Dictionary<string, object>
			{
				{"ts", assets.framework.models.time.TimeValue.GetUnixTime()}
			};

			// Sent straight through the service, because the CommandManager is created only later,
			// in LoadCoroutine.
			var request = new assets.framework.service.Request(
				"get",
				gData,
				OnPlayerLoadComplete, OnPlayerLoadCompleteError);

			_config.Service.SingleRequest(request, _config.UseRequestsCompression);
		}

		/// <summary>
		/// Shows the server error payload as JSON in a message box, or the connection-error dialog
		/// while there is no state manager to show it. If serialization throws, for example because
		/// the node or its dictionary is null, a fixed text is used instead. Start-up does not
		/// continue after this.
		/// </summary>
		private void OnPlayerLoadCompleteError(assets.framework.core.repositories.RawNode rawNode)
		{
			string msg;

			try
			{
				msg = JSON.Instance.ToJSON(rawNode.Dictionary);
				GameLogger.LogError(msg);
			}
			catch (Exception)
			{
				msg = "Error: input RawNode is null";
				GameLogger.LogError(msg);
			}

			// _stateManager is created only in LoadCoroutine. On this path it is still null unless
			// an earlier run set it; without its display the connection checker's error dialog is
			// shown instead.
			if (_stateManager != null)
				_stateManager.Display.ShowDialog("UIMessageBoxDialog", new Dictionary<string, object>() {{"text", msg}});
			else
				_networkChecker.ShowErrorConnection();

			GameLogger.LogError("Player data loading error");
		}

		/// <summary>
		/// The coroutine runs on _gameLoopBehaviour, so its work spreads over frames. Unity stops a
		/// coroutine if the host's GameObject is deactivated or destroyed.
		/// </summary>
		private void OnPlayerLoadComplete(assets.framework.core.repositories.RawNode rawNode)
		{
			_gameLoopBehaviour.StartCoroutine(LoadCoroutine(rawNode));
		}

		/// <summary>
		/// Builds the live game state from the player response in stages. It yields
		/// WaitForEndOfFrame between stages, so each stage runs in a later frame and the progress
		/// increments can be drawn in between. The order matters: the player and server time come
		/// first, then the command wiring and the state manager, then the start-up changes to the
		/// model, and last the display and the bundle choice, which need the state manager.
		/// </summary>
		private IEnumerator LoadCoroutine(assets.framework.core.repositories.RawNode rawNode)
		{
			// The first yield moves all of this work out of the network callback and into a later
			// frame.
			yield return new WaitForEndOfFrame();

			if (_bundlesLoader != null)
			{
				_bundlesLoader.IncInitedProgress();
			}

			// The player model is read from the response's "player" node, with '/' as the path
			// separator, and built with the reference repositories and config. The service Uid,
			// not the uid from authentication, identifies the player.
			var player = new Player(_config.Service.Uid, _repositories, rawNode.GetNode("player", '/'), _config);
			// The player is added to the shared user list under its social connect data.
			// StateManager later receives that same list.
			_allUsers.Add(player.SocialConnect, _config.Service.Uid);

			// Frame boundary; the progress step that follows marks the player as built.
			yield return new WaitForEndOfFrame();

			if (_bundlesLoader != null)
			{
				_bundlesLoader.IncInitedProgress();
			}

			GameLogger.Log("Server time: " + rawNode.GetDouble("time"));
			// The response's "time" is read twice: once for the log and once to set the server
			// clock. Both happen before the views and state manager are built.
			assets.framework.models.time.TimeValue.SetServerTime(rawNode.GetDouble("time"));

			// Views are built from the repositories, config and player. They go to the
			// StateManager together with the command manager's service.
			var views = new AllViews(_repositories, _config, player);
			// Bound to the same service and player. Commands then wires player events to it.
			var commandManager = new CommandManager(_config.Service, player);

			// Runs before the model changes further down, so any registered event that those
			// changes raise already has its command attached.
			Commands(commandManager, player);

			// Any command request error shows a message box through OnPackageRequestError. The
			// string labels this listener.
			commandManager.Event.Attach(
				commandManager.CommandEvent.error, OnPackageRequestError,
				"*AppInitialization -> OnPlayerLoadComplete");
			// Ratings receive the command manager only after all commands are registered.
			_ratings.EnableReloading(commandManager);

			// Created from everything built so far. There is no yield between this line and the
			// error listener attached above, so _stateManager is set before any other code runs
			// that could report an error to OnPackageRequestError.
			_stateManager = new StateManager(player, _repositories, views, _config.Service, _allUsers, _ratings, _config);

			yield return new WaitForEndOfFrame();

			if (_bundlesLoader != null)
			{
				_bundlesLoader.IncInitedProgress();
			}

			var builderMap = player.BuilderMaps["0"];
			CurrentConstructions currentConstructions = builderMap.CurrentConstructions;

			foreach (var currentConstructionsPair in currentConstructions)
			{
			}

			Assets.framework.models.pve_maps.PveMap mainPveMap = player.PveMaps["0"];

			// Battles still marked as current at load are failed, with 0 for both arguments. An
			// entry whose CurrentBattleZoneId is empty has no battle in progress and is skipped.
			// Any other entry must name a zone in Zones and a battle in that zone's Battles.
			foreach (var currentBattlePair in mainPveMap.CurrentBattles)
			{
				if (currentBattlePair.Value.CurrentBattleZoneId != string.Empty)
				{
					var pveZone = mainPveMap.Zones[currentBattlePair.Value.CurrentBattleZoneId];
					var pvePveBattle = pveZone.Battles[currentBattlePair.Value.CurrentBattleId];
					GameLogger.Log("Try failing battle " + pvePveBattle.Id);

					// The battle-failed event is registered as "fail_battle" in Commands, so if
					// Fail raises it, the command goes out through the wiring made above.
					pvePveBattle.Fail(0, 0);

					GameLogger.Log("Failing complete " + pvePveBattle.Id);
				}
			}

			// Achievements, tutorials and mini tutorials all follow the same rule: each available
			// one has its trigger activated once here at start.
			foreach (var achievementPair in player.Achievements)
			{
				var achievement = achievementPair.Value;
				if (achievement.IsAvailable())
				{
					achievement.Trigger.TriggerActivate();
				}
			}

			foreach (var tutorialPair in player.Tutorials)
			{
				var tutorial = tutorialPair.Value;
				if (tutorial.IsAvailable())
				{
					tutorial.Trigger.TriggerActivate();
				}
			}

			foreach (var tutorialPair in player.MiniTutorials)
			{
				var tutorial = tutorialPair.Value;
				if (tutorial.IsAvailable())
				{
					tutorial.Trigger.TriggerActivate();
				}
			}

			// Balloon "0" is generated only when its requirement passes and it is not already
			// available, so a balloon that is available at load is kept as it is.
			Assets.framework.models.balloon.Balloon testBalloon = _stateManager.Player.Balloons["0"];

			if (testBalloon.Requirement.Check() && !testBalloon.CheckBaloonAvailable())
			{
				testBalloon.Generate();
			}

			// Leftover transactions are applied only after the player, the commands and the state
			// manager are all in place.
			player.UnusedTransactions.UseTransactions();

			// The asset manager gets the repository URL, the repositories' "bundles" entry and the
			// state manager. It must be set up before LoadBundles at the end of this coroutine.
			AssetManager.Setup(_config.RepositoryUrl, _repositories.Get("bundles"), _stateManager);

			// The display gets its image base URL before the fade and the bundle loader are used.
			_stateManager.Display.Init(_config.ResourcesImageUrl);
			// The fade is there before the bundles download, since a dialog (the unbound-progress
			// warning) may show while they do.
			_stateManager.Display.AddFade();

			yield return new WaitForEndOfFrame();

			if (_bundlesLoader != null)
			{
				_bundlesLoader.IncInitedProgress();
			}

			// The display's bundle loader is started before the main bundle list is chosen and
			// LoadBundles is called.
			_stateManager.Display.BundlesLoader.StartAll();


			// Bundle choice: resourcesAll holds 11 names and tutorialResources holds 6. With a
			// tutorial at its first step, only the 6 are loaded. With a tutorial past that step,
			// the 11 plus three more are loaded, 14 in all. With no open tutorial, the 11 are
			// loaded. Only the first two cases include "comix1-3".
			List<string> resources = new List<string>();
			List<string> resourcesAll = new List<string>() {
				"common",
				"background_island",
				"totems_ship",
				"ui_transactions",
				"atlases",
				"uidialogues",
				"boosters",
				"full_screen",
				"tutorial",
				"audio_music_start",
				"audio_sounds_start",
				};
			// Five of its six names are also in resourcesAll; "comix1-3" is the one it adds.
			List<string> tutorialResources = new List<string>() {
				"common",
				"atlases",
				"comix1-3",
				"full_screen",
				"audio_music_start",
				"audio_sounds_start", };

			// Stays null when no tutorial is open, which selects the full set below.
			Quest mainTutorial = null;

			foreach (var tutorialPair in player.Tutorials)
			{
				var tutorial = tutorialPair.Value;

				// This is the same test ShowMainScreen uses, so the bundle choice and the first
				// screen agree on whether a tutorial is open. The first match in enumeration order
				// is used.
				if (tutorial.IsAvailable() && !tutorial.IsCompleted())
				{
					mainTutorial = tutorial;
					break;
				}
			}

			if (mainTutorial != null)
			{
				// The casts require the tutorial's trigger to be a StartRequirementTrigger that
				// wraps a ChainTrigger; any other shape throws InvalidCastException. Step "00" of
				// the chain shows whether the tutorial is still at its start.
				var startReqTrigger = (StartRequirementTrigger) mainTutorial.Trigger;
				var chainTrigger = (ChainTrigger) startReqTrigger.Trigger;
				var first = chainTrigger.Triggers["00"];

				// If the first step is still available, the player has not got past the start, so
				// only the smaller set is loaded.
				if (first.IsAvailable())
				{
					resources.AddRange(tutorialResources);
				}
				else
				{
					// A tutorial past its first step gets every bundle, plus the comic, ship
					// background and sector bundles added below.
					resources.AddRange(resourcesAll);
					resources.Add("comix1-3");
					resources.Add("background_ships");
					resources.Add("sector0");
				}
			}
			else
			{
				resources.AddRange(resourcesAll);
			}

			// One more frame passes before loading, so the last progress step above can be drawn.
			yield return new WaitForEndOfFrame();

			// OnMainResourcesLoaded runs once these bundles are loaded and then goes on to
			// RunGame.
			AssetManager.LoadBundles(resources, OnMainResourcesLoaded);
		}

		/// <summary>
		/// Last loading step: the sounds, then the "Load:Completed" analytics
		/// event that pairs with "Load:Started" in Run.
		/// </summary>
		private void OnMainResourcesLoaded(bool obj)
		{
			_stateManager.SoundManager.LoadSound();
			GameAnalytics.NewDesignEvent("Load:Completed");

			// RunGame's own guard makes a repeated load callback harmless.
			RunGame();
		}

		/// <summary>
		/// Final step: applies the language, then goes to ShowMainScreen, passing first through a
		/// one-time low-memory warning when one is needed.
		/// </summary>
		private void RunGame()
		{
			if (_isGameRun) return;

			_isGameRun = true;

			// The language is set after the bundles are loaded and before any screen or dialog is
			// shown, so the first view already uses it.
			SetLanguage();

			// SystemInfo.systemMemorySize is given in megabytes, and PlayerPrefs.GetInt returns 0
			// for a missing key. So the warning shows on the first run of a device with at most
			// 512 MB, and "first_run" is set to 1 before the dialog so it never shows again.
			// Example: a 512 MB device shows the dialog on its first start; on the next start
			// first_run is 1 and the main screen opens directly. A 1024 MB device never sees the
			// dialog and never sets the key.
			if (SystemInfo.systemMemorySize <= 512 && PlayerPrefs.GetInt("first_run") == 0)
			{
				PlayerPrefs.SetInt("first_run", 1);

				var power = _stateManager.Display
					.ShowDialog("UIConfirmView",
						new Dictionary<string, object>
						{
							{"title", "ui-warning"},
							{"text", "warning_little_ram"},
							{"onlyYesButton", true},
							{"hideOnClick", false},
							{"yesButtonText", "ui-continue"}
						});

				// The main screen waits for confirmation. The dialog offers only a yes button, so
				// confirming is the way forward.
				power.OnConfirmed += (result =>
				{
					ShowMainScreen();
				});
			}
			else
			{
				ShowMainScreen();
			}
		}

		/// <summary>
		/// Chooses the first screen. If any tutorial is available and not finished, the tutorial
		/// director takes over. Otherwise, while the "pve_start_a" version check fails, the main
		/// screen opens with the "StartGame" tutorial mark. Once that check passes, the map screen
		/// opens.
		/// </summary>
		private void ShowMainScreen()
		{
			if (_stateManager.Player.Tutorials.Any(tutorial => tutorial.Value.IsAvailable() && !tutorial.Value.IsCompleted()))
			{
				_stateManager.TutorialDirector.Init();
			}
			else if (!_stateManager.Player.Versions.Check("pve_start_a"))
			{
				_stateManager.Display.ShowScreen("UIMainScreenView", new Dictionary<string, object>()
			{
				{ "tutorialMark", "StartGame" } });
			}
			else
			{
				_stateManager.Display.ShowScreen("UIMapScreenView");
			}
		}

		/// <summary>
		/// Error handler for command requests, attached in LoadCoroutine. It shows the failing
		/// request's message as JSON, or a fixed text if serialization throws, in the same message
		/// box that OnPlayerLoadCompleteError uses. The cast requires param to be a RequestParams.
		/// The dialog needs _stateManager, which is set in the same coroutine stage as the
		/// attachment.
		/// </summary>
		private void OnPackageRequestError(CoreParams cp, IModelParams param)
		{
			assets.framework.service.RequestParams p = (assets.framework.service.RequestParams) param;

			string msg;

			try
			{
				msg = JSON.Instance.ToJSON(p.Message.Dictionary);
				GameLogger.LogError(msg);
			}
			catch (Exception)
			{
				msg = "Error: input RawNode is null";
				GameLogger.LogError(msg);
			}

			_stateManager.Display.ShowDialog("UIMessageBoxDialog", new Dictionary<string, object>() {{"text", msg}});
		}

		/// <summary>
		/// Registers every model and view variant with FactoryManager in a single call. commonTypes
		/// lists the base types. Each FactoryVariant pairs a concrete type with one of those bases
		/// and a key. Keys repeat across bases: "limited_resource" is used for prices,
		/// requirements, rewards and views, and "range" for both amounts and calculators, so a key
		/// means something only together with its base. Some concrete types serve several keys; for
		/// example, LimitedResourceRewardResultView is registered for both "limited_resource" and
		/// "limited_resource_percent".
		/// </summary>
		private void Factories()
		{

			// The base types. Every base named in the providers list below appears here, and
			// TaskElementBase appears here without any variant.
			List<Type> commonTypes = new List<Type>
        {
        typeof( AssetSource ),
        typeof( Assets.framework.models.amountBuilders.calculators.AmountCalculator ),
        typeof( assets.framework.models.amounts.Amount ),
		typeof( assets.framework.models.paths.choices.PathChoice ),
        typeof( assets.framework.models.prices.Price ),
        typeof( assets.framework.models.prices.SetAmountPrice ),
        typeof( Assets.framework.models.quests.triggers.Trigger ),
        typeof( Assets.framework.models.quests.triggers.associations.Association ),
        typeof( Assets.framework.models.quests.triggers.counters.Counter ),
		typeof( assets.framework.models.randoms.RandomModel ),
        typeof( assets.framework.models.requirement.Requirement ),
        typeof( assets.framework.models.rewards.Reward ),
        typeof( assets.framework.models.rewards.SetAmountReward ),
        typeof( Assets.game.match3.model.boosters.BoosterMatch3 ),
        typeof( Assets.game.match3.model.elements.EffectBase ),
        typeof( Assets.game.match3.model.elements.ElementBase ),
        typeof( Assets.game.match3.model.elements.behaviours.cellsSelectors.CellSelector ),
        typeof( Assets.game.match3.model.elements.behaviours.fatalities.Fatality ),
        typeof( Assets.game.match3.model.elements.behaviours.trigger.TaskElementBase ),
        typeof( Assets.game.models.tasks.TaskModel ),
        typeof( Assets.game.views.Prices.PriceView ),
        typeof( Assets.game.views.Prices.SetAmount.SetAmountPriceView ),
        typeof( Assets.game.views.Prices.ShopPrices.UiShopPriceView ),
        typeof( Assets.game.views.requirements.requirementStrings.RequirementShortStringView ),
        typeof( Assets.game.views.requirements.requirementStrings.RequirementStringView ),
        typeof( Assets.game.views.rewards.RewardView ),
        typeof( Assets.game.views.rewards.SetAmountRewardView ),
        typeof( Assets.game.views.triggers.TriggerView ),
        typeof( Assets.game.views.rewards.results.RewardResultView ),
		typeof( Converter ),
		typeof( Assets.game.match3.model.elements.InteractionVariants.InteractionBase ),
		typeof(Assets.framework.models.experiences.ExperienceFunction),
        };

			// The arguments are in the order concrete type, base type, key. Within each base, no
			// key repeats in this list. A new variant needs an entry here with its base and key,
			// and its base must be in commonTypes.
			List<FactoryVariant> providers = new List<FactoryVariant>
        {
        new FactoryVariant(typeof(BundleResourcesSource), typeof(AssetSource),
		                   "bundle_resources" ),	
        new FactoryVariant(typeof(BundleSource), typeof(AssetSource),
		                   "bundle" ),
        new FactoryVariant(typeof(ResourcesSource), typeof(AssetSource),
		                   "resources" ),
        new FactoryVariant(typeof(StreamingSource), typeof(AssetSource),
		                   "streaming" ),
        new FactoryVariant(typeof(Assets.framework.models.actions.counters.ActionCounter),
			typeof(Assets.framework.models.quests.triggers.counters.Counter), "action"),
        new FactoryVariant(typeof(Assets.framework.models.amountBuilders.calculators.DiscreteAmountCalculator),
			typeof(Assets.framework.models.amountBuilders.calculators.AmountCalculator), "discrete"),
        new FactoryVariant(typeof(Assets.framework.models.amountBuilders.calculators.MultiplierAmountCalculator),
			typeof(Assets.framework.models.amountBuilders.calculators.AmountCalculator), "mult"),
        new FactoryVariant(typeof(Assets.framework.models.amountBuilders.calculators.RangeAmountCalculator),
			typeof(Assets.framework.models.amountBuilders.calculators.AmountCalculator), "range"),
		new FactoryVariant(typeof(Assets.framework.models.amountBuilders.calculators.CocAmountCalculator),
			typeof(Assets.framework.models.amountBuilders.calculators.AmountCalculator), "coc"), 
        new FactoryVariant(typeof(assets.framework.models.amounts.CriticalAmount),
			typeof(assets.framework.models.amounts.Amount), "critical"),
        new FactoryVariant(typeof(assets.framework.models.amounts.RangeAmount  ),
			typeof(assets.framework.models.amounts.Amount), "range"),
        new FactoryVariant(typeof(assets.framework.models.amounts.RleSetAmount  ),
			typeof(assets.framework.models.amounts.Amount), "rle_set"),
        new FactoryVariant(typeof(assets.framework.models.amounts.SetAmount  ),
			typeof(assets.framework.models.amounts.Amount), "set"),
        new FactoryVariant(typeof(assets.framework.models.amounts.SimpleAmount),
			typeof(assets.framework.models.amounts.Amount), "simple"),
        new FactoryVariant(typeof(Assets.framework.models.buildings.BuildingLevelRequirement),
			typeof(assets.framework.models.requirement.Requirement), "building_level"),
        new FactoryVariant(typeof(Assets.framework.models.buildings.associations.BuildingLevelAssociation),
			typeof(Assets.framework.models.quests.triggers.associations.Association), "building_level"),
        new FactoryVariant(typeof(Assets.framework.models.buildings.counters.BuildingConstructionAcceleratedCounter),
			typeof(Assets.framework.models.quests.triggers.counters.Counter), "building_construction_accelerated"),
        new FactoryVariant(typeof(Assets.framework.models.buildings.counters.BuildingConstructionCompletedCounter),
			typeof(Assets.framework.models.quests.triggers.counters.Counter), "building_construction_completed"),
        new FactoryVariant(typeof(Assets.framework.models.buildings.counters.BuildingConstructionStartedCounter),
			typeof(Assets.framework.models.quests.triggers.counters.Counter), "building_construction_started"),
        new FactoryVariant(typeof(Assets.framework.models.map.CurrentConstructionsRequirement),
			typeof(assets.framework.models.requirement.Requirement), "current_constructions"),
        new FactoryVariant(typeof(Assets.framework.models.map.ConstructionBoughtRequirement),
			typeof(assets.framework.models.requirement.Requirement), "construction_bought"),
        new FactoryVariant(typeof(Assets.framework.models.heroes.HeroUpgradeAvailableRequirement),
			typeof(assets.framework.models.requirement.Requirement), "hero_upgrade_available"),
        new FactoryVariant(typeof(Assets.framework.models.heroes.HeroBoughtRequirement),
			typeof(assets.framework.models.requirement.Requirement), "hero_bought"),
        new FactoryVariant(typeof(Assets.framework.models.heroes.HeroReward),
			typeof(assets.framework.models.rewards.Reward), "hero"),
        new FactoryVariant(typeof(assets.framework.models.paths.choices.RleSetPathChoice),
			typeof(assets.framework.models.paths.choices.PathChoice), "rle"),
        new FactoryVariant(typeof(Assets.framework.models.presents.counters.ReceivePresentCounter),
			typeof(Assets.framework.models.quests.triggers.counters.Counter), "receive_present"),
        new FactoryVariant(typeof(assets.framework.models.prices.CompositePrice  ),
			typeof(assets.framework.models.prices.Price), "composite"),
        new FactoryVariant(typeof(assets.framework.models.prices.InfinityPrice  ),
			typeof(assets.framework.models.prices.Price), "infinity"),
        new FactoryVariant(typeof(assets.framework.models.prices.RequirementPrice  ),
			typeof(assets.framework.models.prices.Price), "requirement"),
        new FactoryVariant(typeof(Assets.framework.models.pve_maps.CurrentBattleComplexityReward),
			typeof(assets.framework.models.rewards.Reward), "current_battle_complexity"),
		new FactoryVariant(typeof(Assets.framework.models.pve_maps.zones.associations.ZoneAssociation),
			typeof(Assets.framework.models.quests.triggers.associations.Association), "zone"),
        new FactoryVariant(typeof(Assets.framework.models.pve_maps.zones.battles.BattleCompleteAssociation),
			typeof(Assets.framework.models.quests.triggers.associations.Association), "battle_complete"),
        new FactoryVariant(typeof(Assets.framework.models.pve_maps.zones.battles.BattleCompleteRequirement),
			typeof(assets.framework.models.requirement.Requirement), "battle"),
        new FactoryVariant(typeof(Assets.framework.models.pve_maps.zones.battles.BattleNewScoreRequirement),
			typeof(assets.framework.models.requirement.Requirement), "battle_new_score"),
        new FactoryVariant(typeof(Assets.framework.models.pve_maps.zones.battles.BattleScoreRequirement),
			typeof(assets.framework.models.requirement.Requirement), "battle_score"),
        new FactoryVariant(typeof(Assets.framework.models.pve_maps.CurrentBattleSaleRequirement),
			typeof(assets.framework.models.requirement.Requirement), "current_battle_sale"),
        new FactoryVariant(typeof(Assets.framework.models.pve_maps.CurrentBattleSaleReward),
			typeof(assets.framework.models.rewards.Reward), "current_battle_sale"),
        new FactoryVariant(typeof(Assets.framework.models.pve_maps.zones.battles.SetBattleStoryReward),
			typeof(assets.framework.models.rewards.Reward), "set_battle_story"),
        new FactoryVariant(typeof(Assets.framework.models.pvp_maps.calculators.PvpLoseRewardCalculator),
			typeof(Assets.framework.models.amountBuilders.calculators.AmountCalculator), "pvp_lose"),
        new FactoryVariant(typeof(Assets.framework.models.pvp_maps.calculators.PvpWinRewardCalculator),
			typeof(Assets.framework.models.amountBuilders.calculators.AmountCalculator), "pvp_win"),
        new FactoryVariant(typeof(Assets.framework.models.quests.QuestReward),
			typeof(assets.framework.models.rewards.Reward), "quest"),
        new FactoryVariant(typeof(Assets.framework.models.analytics.TrackReward),
			typeof(assets.framework.models.rewards.Reward), "track"),
        new FactoryVariant(typeof(Assets.framework.models.quests.triggers.AndTrigger),
			typeof(Assets.framework.models.quests.triggers.Trigger), "and"),
        new FactoryVariant(typeof(Assets.framework.models.quests.triggers.StartRequirementTrigger),
			typeof(Assets.framework.models.quests.triggers.Trigger), "start_requirement"),
        new FactoryVariant(typeof(Assets.framework.models.quests.triggers.AssociationTrigger),
			typeof(Assets.framework.models.quests.triggers.Trigger), "association"),
        new FactoryVariant(typeof(Assets.framework.models.quests.triggers.ChainTrigger  ),
			typeof(Assets.framework.models.quests.triggers.Trigger), "chain"),
        new FactoryVariant(typeof(Assets.framework.models.quests.triggers.ClaimRewardTrigger),
			typeof(Assets.framework.models.quests.triggers.Trigger), "claim_reward"),
        new FactoryVariant(typeof(Assets.framework.models.quests.triggers.OrTrigger      ),
			typeof(Assets.framework.models.quests.triggers.Trigger), "or"),
        new FactoryVariant(typeof(Assets.framework.models.quests.triggers.SingleCounterTrigger),
			typeof(Assets.framework.models.quests.triggers.Trigger), "single_counter"),
		new FactoryVariant(typeof(Assets.framework.models.randoms.implementation.SinRandomModel),
			typeof(assets.framework.models.randoms.RandomModel), "sin"), 
        new FactoryVariant(typeof(assets.framework.models.requirement.AndRequirement),
			typeof(assets.framework.models.requirement.Requirement), "and"),
        new FactoryVariant(typeof(assets.framework.models.requirement.CompositeRequirement),
			typeof(assets.framework.models.requirement.Requirement), "composite"),
        new FactoryVariant(typeof(Assets.framework.models.requirement.NotRequirement),
			typeof(assets.framework.models.requirement.Requirement), "not"),
        new FactoryVariant(typeof(assets.framework.models.requirement.OrRequirement),
			typeof(assets.framework.models.requirement.Requirement), "or"),
        new FactoryVariant(typeof(Assets.framework.models.requirement.SelectRequirement),
			typeof(assets.framework.models.requirement.Requirement), "select"),
        new FactoryVariant(typeof(Assets.framework.models.versions.VersionRequirement),
			typeof(assets.framework.models.requirement.Requirement), "version"),
        new FactoryVariant(typeof(Assets.framework.models.resources.expiringResources.ExpiringResourceRequirement),
			typeof(assets.framework.models.requirement.Requirement), "expiring_resource"),
        new FactoryVariant(typeof(Assets.framework.models.resources.expiringResources.ExpiringResourceReward),
			typeof(assets.framework.models.rewards.Reward), "expiring_resource"),
		new FactoryVariant(typeof(Assets.framework.models.experiences.ExperienceRequirement),
			typeof(assets.framework.models.requirement.Requirement), "experience"),
		new FactoryVariant(typeof(Assets.framework.models.experiences.ExperienceReward),
			typeof(assets.framework.models.rewards.Reward), "experience"),
		new FactoryVariant(typeof(Assets.framework.models.experiences.ExperienceSetAmountReward),
			typeof(assets.framework.models.rewards.SetAmountReward), "experience"),
		new FactoryVariant(typeof(Assets.framework.models.experiences.associations.ExperienceAssociation),
			typeof(Assets.framework.models.quests.triggers.associations.Association), "experience"),
		new FactoryVariant(typeof(Assets.framework.models.experiences.TableExperience	),
			typeof(Assets.framework.models.experiences.ExperienceFunction), "table"),		
		new FactoryVariant(typeof(assets.framework.models.resources.limitedResources.LimitedResourceBoostPrice),
			typeof(assets.framework.models.prices.Price), "limited_resource_boost"),
        new FactoryVariant(typeof(assets.framework.models.resources.limitedResources.LimitedResourceBoostReward),
			typeof(assets.framework.models.rewards.Reward), "limited_resource_boost"),
        new FactoryVariant(typeof(assets.framework.models.resources.limitedResources.LimitedResourceNotMaximumRequirement),
			typeof(assets.framework.models.requirement.Requirement), "limited_resource_not_maximum"),
        new FactoryVariant(typeof(assets.framework.models.resources.limitedResources.LimitedResourcePrice),
			typeof(assets.framework.models.prices.Price), "limited_resource"),
        new FactoryVariant(typeof(assets.framework.models.resources.limitedResources.LimitedResourceRequirement),
			typeof(assets.framework.models.requirement.Requirement), "limited_resource"),
        new FactoryVariant(typeof(assets.framework.models.resources.limitedResources.LimitedResourceReward),
			typeof(assets.framework.models.rewards.Reward), "limited_resource"),
        new FactoryVariant(typeof(Assets.framework.models.resources.limitedResources.LimitedResourcePercentReward),
			typeof(assets.framework.models.rewards.Reward), "limited_resource_percent"),
        new FactoryVariant(typeof(assets.framework.models.resources.limitedResources.LimitedResourceSetAmountPrice),
			typeof(assets.framework.models.prices.SetAmountPrice), "limited_resource"),
		new FactoryVariant(typeof(assets.framework.models.resources.limitedResources.LimitedResourceSetAmountReward),
			typeof(assets.framework.models.rewards.SetAmountReward), "limited_resource"),
		new FactoryVariant(typeof(Assets.framework.models.resources.limitedResources.associations.LimitedResourceAssociation),
			typeof(Assets.framework.models.quests.triggers.associations.Association), "limited_resource"),
		new FactoryVariant(typeof(Assets.framework.models.resources.limitedResources.counters.LimitedResourceCounter),
			typeof(Assets.framework.models.quests.triggers.counters.Counter), "limited_resource"), 
        new FactoryVariant(typeof(assets.framework.models.resources.renewableResources.RenewableResourcePrice),
			typeof(assets.framework.models.prices.Price), "renewable_resource"),
        new FactoryVariant(typeof(assets.framework.models.resources.renewableResources.RenewableResourceReward),
			typeof(assets.framework.models.rewards.Reward), "renewable_resource"),
        new FactoryVariant(typeof(assets.framework.models.resources.staticResources.StaticResourcePrice),
			typeof(assets.framework.models.prices.Price), "static_resource"),
        new FactoryVariant(typeof(assets.framework.models.resources.staticResources.StaticResourceRequirement),
			typeof(assets.framework.models.requirement.Requirement), "static_resource"),
        new FactoryVariant(typeof(assets.framework.models.resources.staticResources.StaticResourceEqualRequirement),
			typeof(assets.framework.models.requirement.Requirement), "static_resource_equal"),
        new FactoryVariant(typeof(assets.framework.models.resources.staticResources.StaticResourceReward),
			typeof(assets.framework.models.rewards.Reward), "static_resource"),
        new FactoryVariant(typeof(Assets.framework.models.resources.staticResources.RandomStaticResourceReward),
			typeof(assets.framework.models.rewards.Reward), "random_static_resource"),
        new FactoryVariant(typeof(assets.framework.models.resources.staticResources.StaticResourceSetAmountPrice),
			typeof(assets.framework.models.prices.SetAmountPrice), "static_resource"),
		new FactoryVariant(typeof(assets.framework.models.resources.staticResources.StaticResourceSetAmountReward),
			typeof(assets.framework.models.rewards.SetAmountReward), "static_resource"),
		new FactoryVariant(typeof(Assets.framework.models.resources.staticResources.associations.StaticResourceAssociation),
			typeof(Assets.framework.models.quests.triggers.associations.Association), "static_resource"),
		new FactoryVariant(typeof(Assets.framework.models.incoming.pvp.associations.IncomingPvpAssociation),
			typeof(Assets.framework.models.quests.triggers.associations.Association), "pvp_incoming"),
		new FactoryVariant(typeof(Assets.framework.models.pvp_maps.association.PvpWinCounter),
			typeof(Assets.framework.models.quests.triggers.counters.Counter), "pvp_win"), 
        new FactoryVariant(typeof(Assets.framework.models.resources.timeResources.TimeResourcePrice),
			typeof(assets.framework.models.prices.Price), "time_resource"),
        new FactoryVariant(typeof(Assets.framework.models.resources.timeResources.TimeResourceRequirement),
			typeof(assets.framework.models.requirement.Requirement), "time_resource"),
		new FactoryVariant(typeof(Assets.framework.models.resources.timeResources.TimeResourcePeriodRequirement),
			typeof(assets.framework.models.requirement.Requirement), "time_resource_period"),
		new FactoryVariant(typeof(Assets.framework.models.resources.timeResources.TimeResourceReward),
			typeof(assets.framework.models.rewards.Reward), "time_resource"),
		new FactoryVariant(typeof(Assets.framework.models.resources.timeResources.associations.TimeResourceAssociation),
			typeof(Assets.framework.models.quests.triggers.associations.Association), "time_resource"),
        new FactoryVariant(typeof(assets.framework.models.rewards.CompositeOneReward),
			typeof(assets.framework.models.rewards.Reward), "composite_one"),
        new FactoryVariant(typeof(assets.framework.models.rewards.CompositeReward),
			typeof(assets.framework.models.rewards.Reward), "composite"),
        new FactoryVariant(typeof(assets.framework.models.rewards.RandomReward),
			typeof(assets.framework.models.rewards.Reward), "random"),
        new FactoryVariant(typeof(assets.framework.models.rewards.RequirementReward),
			typeof(assets.framework.models.rewards.Reward), "requirement"),
        new FactoryVariant(typeof(assets.framework.models.rewards.RequirementSetAmountReward),
			typeof(assets.framework.models.rewards.SetAmountReward), "requirement"),
        new FactoryVariant(typeof(Assets.framework.models.rewards.SetRandomAmountReward),
			typeof(assets.framework.models.rewards.SetAmountReward), "random"),
        new FactoryVariant(typeof(assets.framework.models.rewards.WeightReward),
			typeof(assets.framework.models.rewards.Reward), "weight"),
		new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.cellsSelectors.IdCellSelector),
			typeof(Assets.game.match3.model.elements.behaviours.cellsSelectors.CellSelector),
			"cell_by_id"),
		new FactoryVariant(typeof(Assets.framework.models.converters.Converter),
			typeof(Converter), "simple_converter"),		
		new FactoryVariant(typeof(Assets.framework.models.converters.LimitedResourcePercentConverter),
			typeof(Converter), "limited_resource_percent_converter"),
		new FactoryVariant(typeof(Assets.framework.models.converters.LimitedResourceFillConverter),
			typeof(Converter), "limited_resource_fill_converter"), 
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.RandomBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "random_booster"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.ThunderstormBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "thunderstorm"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.TutorialDBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "tutorial_d_booster"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.TutorialEffectBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "tutorial_selected_booster"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.ResetCooldownBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "reset_cooldown"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.DamageRandomDefenceBuildingBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "damage_random_defence_building"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.DestroyRandomDefenceBuildingBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "destroy_random_defence_building"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.CellEffectImmunityBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "cell_effect_immunity"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.TeleportRandomBuildingBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "teleport_random_building"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.ClearEffectBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "clear_effect"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.DelayedDamageBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "delayed_damage"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.DelayedDamageDefenceBuildingBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "delayed_damage_defence_building"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.IncGetDamageBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "inc_get_damage"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.AddElementBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "add_element"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.MarkToAttackBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "mark_to_attack"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.AddFatalityElementsBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "add_fatality_element"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.ActivateFatalityElementsBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "activate_fatality_element"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.AddMovesBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "add_moves"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.AddTimeBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "add_time"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.AreaDamageBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "area_damage"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.BoardingGameBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "boarding_game"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.BuildingSilenceBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "building_silence"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.ClearCellBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "clear_cell"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.DamageAllBuildingsBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "damage_all_buildings"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.DamageRandomBuildingBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "damage_random_building"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.DamageHurtBuildingBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "damage_hurt"),	
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.DestroyEffectBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "destroy_effect"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.DestroyEffectVerticalBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "destroy_effect_vertical"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.DomeBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "dome_booster"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.EffectImmunityBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "effect_immunity"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.IncDamageBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "inc_damage"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.LineDamageBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "line_damage"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.MixBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "mix"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.PeriodicDamageBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "periodic_damage"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.PointDamageBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "point_damage"),
        new FactoryVariant(typeof(Assets.game.match3.model.boosters.SwapBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "swap"),
		new FactoryVariant(typeof(Assets.game.match3.model.boosters.ChainLightningBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "chain_lightning"), 
		new FactoryVariant(typeof(Assets.game.match3.model.boosters.ShiftBuildingBooster),
			typeof(Assets.game.match3.model.boosters.BoosterMatch3), "shift_building"), 
        new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.bonus.Bomb ),
			typeof(Assets.game.match3.model.elements.ElementBase), "bomb"),
        new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.bonus.Lined   ),
			typeof(Assets.game.match3.model.elements.ElementBase), "lined"),
        new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.bonus.Shifting),
			typeof(Assets.game.match3.model.elements.ElementBase), "shifting"),
		new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.building.Apiary),
			typeof(Assets.game.match3.model.elements.ElementBase), "apiary"),
        new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.building.ArcherTower),
			typeof(Assets.game.match3.model.elements.ElementBase), "archer_tower"),
		new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.building.Ballista),
			typeof(Assets.game.match3.model.elements.ElementBase), "ballista"),
		new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.building.Beetle),
			typeof(Assets.game.match3.model.elements.ElementBase), "beetle"),
        new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.building.Building),
			typeof(Assets.game.match3.model.elements.ElementBase), "building"),
		new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.building.CageTrap),
			typeof(Assets.game.match3.model.elements.ElementBase), "cage_trap"),
        new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.building.CanonTower),
			typeof(Assets.game.match3.model.elements.ElementBase), "canon_tower"),
		new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.building.Crypt),
			typeof(Assets.game.match3.model.elements.ElementBase), "crypt"),
        new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.building.Dome),
			typeof(Assets.game.match3.model.elements.ElementBase), "dome"),
        new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.building.FireMage),
			typeof(Assets.game.match3.model.elements.ElementBase), "fire_mage"),
        new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.building.Fireflies),
			typeof(Assets.game.match3.model.elements.ElementBase), "fireflies"),
        new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.building.Fortress),
			typeof(Assets.game.match3.model.elements.ElementBase), "fortress"),
        new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.building.Geomancer),
			typeof(Assets.game.match3.model.elements.ElementBase), "geomancer"),
        new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.building.HookTower),
			typeof(Assets.game.match3.model.elements.ElementBase), "hook_tower"),
        new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.building.IceMage),
			typeof(Assets.game.match3.model.elements.ElementBase), "ice_mage"),
        new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.building.IllusionBuilder),
			typeof(Assets.game.match3.model.elements.ElementBase), "illusion_builder"),
        new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.building.IllusionBuilding),
			typeof(Assets.game.match3.model.elements.ElementBase), "illusion_building"),
        new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.building.Infects),
			typeof(Assets.game.match3.model.elements.ElementBase), "infects"),
        new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.building.MaxHeal),
			typeof(Assets.game.match3.model.elements.ElementBase), "max_heal"),
        new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.building.Mortar),
			typeof(Assets.game.match3.model.elements.ElementBase), "mortar"),
		new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.building.ResourceStorage),
			typeof(Assets.game.match3.model.elements.ElementBase), "storage"),
        new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.building.Sanctuary),
			typeof(Assets.game.match3.model.elements.ElementBase), "sanctuary"),
        new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.building.SpikeTrap),
			typeof(Assets.game.match3.model.elements.ElementBase), "spike_trap"),
        new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.building.SpikeTrapTrigger),
			typeof(Assets.game.match3.model.elements.ElementBase), "spike_trap_trigger"),
        new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.building.WatchTower),
			typeof(Assets.game.match3.model.elements.ElementBase), "watch_tower"), 
		new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.other.BonusChest),
			typeof(Assets.game.match3.model.elements.ElementBase), "bonus_chest"), 
        new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.fatalities.EmptyFatality),
			typeof(Fatality), "empty"),
		new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.other.BlockedCell),
			typeof(Assets.game.match3.model.elements.ElementBase), "blocked_cell"),
        new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.other.Boarding),
			typeof(Assets.game.match3.model.elements.ElementBase), "boarding"),
        new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.other.Dropdown),
			typeof(Assets.game.match3.model.elements.ElementBase), "dropdown"),
        new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.other.EmptyCell),
			typeof(Assets.game.match3.model.elements.ElementBase), "emptycell"),
        new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.other.GeomancerEffect),
			typeof(Assets.game.match3.model.elements.ElementBase), "geomancer_effect"),
        new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.other.MortarCrater),
			typeof(Assets.game.match3.model.elements.ElementBase), "m_crater"),
        new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.other.PileOfAshes),
			typeof(Assets.game.match3.model.elements.ElementBase), "pile_of_ashes"),
        new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.other.Pirate),
			typeof(Assets.game.match3.model.elements.ElementBase), "corsair"),
		new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.other.Prisoners),
			typeof(Assets.game.match3.model.elements.ElementBase), "prisoners"),
        new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.other.TimeInc),
			typeof(Assets.game.match3.model.elements.ElementBase), "timeinc"),
        new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.simple.Simple  ),
			typeof(Assets.game.match3.model.elements.ElementBase), "simple"),
		new FactoryVariant(typeof(IceTrigger),
			typeof(Assets.game.match3.model.elements.ElementBase), "ice"),
		new FactoryVariant(typeof(Assets.game.match3.model.elements.behaviours.trigger.ChestTrigger),
			typeof(Assets.game.match3.model.elements.ElementBase), "chest_trigger"), 
        new FactoryVariant(typeof(Assets.game.models.tasks.behaviours.ScoreTask),
			typeof(TaskModel), "score"),
        new FactoryVariant(typeof(Assets.game.models.tasks.behaviours.ElementTask),
			typeof(TaskModel), "element"),
        new FactoryVariant(typeof(Assets.game.models.tasks.behaviours.ElementCategoryTask),
			typeof(TaskModel), "element_category" ),
        new FactoryVariant(typeof(Assets.game.models.tasks.behaviours.BuildingsTask),
			typeof(TaskModel), "buildings"),
        new FactoryVariant(typeof(Assets.game.models.tasks.behaviours.StoragesTask),
			typeof(TaskModel), "storages"),
        new FactoryVariant(typeof(Assets.game.models.tasks.behaviours.BaseBuildingsTask),
			typeof(TaskModel), "base_buildings"),
        new FactoryVariant(typeof(Assets.game.match3.model.elements.effects.BurnEffect),
			typeof(Assets.game.match3.model.elements.EffectBase), "burn"),
		new FactoryVariant(typeof(Assets.game.match3.model.elements.effects.FrozenEffect),
			typeof(Assets.game.match3.model.elements.EffectBase), "frozen"),
		new FactoryVariant(typeof(Assets.game.match3.model.elements.effects.ImmunityEffect),
			typeof(Assets.game.match3.model.elements.EffectBase), "immunity"),
		new FactoryVariant(typeof(Assets.game.match3.model.elements.effects.InvisibleDestroyEffect),
			typeof(Assets.game.match3.model.elements.EffectBase), "invisible_destroy"),
		new FactoryVariant(typeof(Assets.game.match3.model.elements.effects.InvisibleEffect),
			typeof(Assets.game.match3.model.elements.EffectBase), "invisible"),
		new FactoryVariant(typeof(Assets.game.match3.model.elements.effects.ShieldEffect),
			typeof(Assets.game.match3.model.elements.EffectBase), "shield"), 
        new FactoryVariant(typeof(Assets.game.match3.model.elements.effects.ParalyzeEffect),
			typeof(Assets.game.match3.model.elements.EffectBase), "paralyze"),
		new FactoryVariant(typeof(Assets.game.match3.model.elements.effects.RootEffect),
			typeof(Assets.game.match3.model.elements.EffectBase), "root"),
		new FactoryVariant(typeof(Assets.game.match3.model.elements.effects.SilenceEffect),
			typeof(Assets.game.match3.model.elements.EffectBase), "silence"),
		new FactoryVariant(typeof(Assets.game.match3.model.elements.effects.SleepEffect),
			typeof(Assets.game.match3.model.elements.EffectBase), "sleep"),
		new FactoryVariant(typeof(Assets.game.match3.model.elements.effects.StunEffect),
			typeof(Assets.game.match3.model.elements.EffectBase), "stun"), 
		new FactoryVariant(typeof(LinedShiftingActivateEffect),
			typeof(Assets.game.match3.model.elements.EffectBase), "lined_shifting_activate"),
		new FactoryVariant(typeof(BombBombActivateEffect),
			typeof(Assets.game.match3.model.elements.EffectBase), "bomb_bomb_activate"),
		new FactoryVariant(typeof(BombShiftingActivateEffect),
			typeof(Assets.game.match3.model.elements.EffectBase), "bomb_shifting_activate"),
		new FactoryVariant(typeof(LinedLinedInteraction),
			typeof(Assets.game.match3.model.elements.InteractionVariants.InteractionBase), "lined_lined"),
		new FactoryVariant(typeof(LinedBombInteraction),
			typeof(Assets.game.match3.model.elements.InteractionVariants.InteractionBase), "lined_bomb"),
		new FactoryVariant(typeof(LinedShiftingInteraction),
			typeof(Assets.game.match3.model.elements.InteractionVariants.InteractionBase), "lined_shifting"),
		new FactoryVariant(typeof(BombBombInteraction),
			typeof(Assets.game.match3.model.elements.InteractionVariants.InteractionBase), "bomb_bomb"),
		new FactoryVariant(typeof(BombShiftingInteraction),
			typeof(Assets.game.match3.model.elements.InteractionVariants.InteractionBase), "bomb_shifting"),
		new FactoryVariant(typeof(SimpleShiftingInteraction),
			typeof(Assets.game.match3.model.elements.InteractionVariants.InteractionBase), "simple_shifting"), 
		new FactoryVariant(typeof(ShiftingShiftingInteractionOther),
			typeof(Assets.game.match3.model.elements.InteractionVariants.InteractionBase), "shifting_shifting"), 
        new FactoryVariant(typeof(Assets.game.views.Prices.CompositePriceView),
			typeof(PriceView), "composite"),
        new FactoryVariant(typeof(Assets.game.views.Prices.RequirementPriceView),
			typeof(PriceView), "requirement"),
        new FactoryVariant(typeof(LimitedResourcePriceView),
			typeof(PriceView), "limited_resource"),
        new FactoryVariant(typeof(Assets.game.views.Prices.RenewableResourcePriceView),
			typeof(PriceView), "renewable_resource"),
        new FactoryVariant(typeof(LimitedResourceSetAmountPriceView),
			typeof(SetAmountPriceView), "limited_resource"),
		new FactoryVariant(typeof(StaticResourceSetAmountPriceView),
			typeof(SetAmountPriceView), "static_resource"), 
        new FactoryVariant(typeof(UiShopLimitedResourcePriceView),
			typeof(UiShopPriceView), "limited_resource"),
		new FactoryVariant(typeof(UiShopStaticResourcePriceView),
			typeof(UiShopPriceView), "static_resource"), 
        new FactoryVariant(typeof(Assets.game.views.Prices.StaticResourcePriceView),
			typeof(PriceView), "static_resource"), 
        new FactoryVariant(typeof(ExpiringResourcesRewardView),
			typeof(RewardView), "expiring_resource"),
        new FactoryVariant(typeof(LimitedResourceRewardView),
			typeof(RewardView), "limited_resource"),
        new FactoryVariant(typeof(LimitedResourcePercentRewardView),
			typeof(RewardView), "limited_resource_percent"),
        new FactoryVariant(typeof(LimitedResourceBoostRewardView),
			typeof(RewardView), "limited_resource_boost"),
        new FactoryVariant(typeof(LimitedResourceSetAmountRewardView),
			typeof(SetAmountRewardView), "limited_resource"),
        new FactoryVariant(typeof(RenewableResourceRewardView),
			typeof(RewardView), "renewable_resource"),
        new FactoryVariant(typeof(StaticResourceRewardView),
			typeof(RewardView), "static_resource"),
        new FactoryVariant(typeof(StaticResourceSetAmountRewardView),
			typeof(SetAmountRewardView), "static_resource"),
        new FactoryVariant(typeof(TimeResourceRewardView),
			typeof(RewardView), "time_resource"),
        new FactoryVariant(typeof(HeroRewardView),
			typeof(RewardView), "hero"),
        new FactoryVariant(typeof(AndRequirementStringView),
			typeof(RequirementStringView), "and"),
        new FactoryVariant(typeof(OrRequirementStringView),
			typeof(RequirementStringView), "or"),
        new FactoryVariant(typeof(VersionRequirementStringView),
			typeof(RequirementStringView), "version"),
        new FactoryVariant(typeof(BattleRequirementShortStringView),
			typeof(RequirementShortStringView), "battle"),
        new FactoryVariant(typeof(BattleRequirementStringView),
			typeof(RequirementStringView), "battle"),
        new FactoryVariant(typeof(BuildingLevelRequirementStringView),
			typeof(RequirementStringView), "building_level"),
        new FactoryVariant(typeof(CurrentConstructionsRequirementStringView),
			typeof(RequirementStringView), "current_constructions"),
        new FactoryVariant(typeof(HeroUpgradeAvailableRequirementStringView),
			typeof(RequirementStringView), "hero_upgrade_available"),
		new FactoryVariant(typeof(LimitedResourceNotMaximumRequirementStringView),
			typeof(RequirementStringView), "limited_resource_not_maximum"),
		new FactoryVariant(typeof(LimitedResourceRequirementStringView),
			typeof(RequirementStringView), "limited_resource"),
		new FactoryVariant(typeof(StaticResourceRequirementStringView),
			typeof(RequirementStringView), "static_resource"),
		new FactoryVariant(typeof(StaticResourceEqualRequirementStringView),
			typeof(RequirementStringView), "static_resource_equal"),
		new FactoryVariant(typeof(TimeResourcePeriodRequirementStringView),
			typeof(RequirementStringView), "time_resource_period"),
		new FactoryVariant(typeof(TimeResourceRequirementStringView),
			typeof(RequirementStringView), "time_resource"),
		new FactoryVariant(typeof(NotRequirementStringView),
			typeof(RequirementStringView), "not"),
		new FactoryVariant(typeof(SelectRequirementStringView),
			typeof(RequirementStringView), "select"), 
        new FactoryVariant(typeof(CompositeRewardView),
			typeof(RewardView), "composite"),
        new FactoryVariant(typeof(WrappedRewardView),
			typeof(RewardView), "requirement"),
        new FactoryVariant(typeof(SingleCounterTriggerView),
			typeof(TriggerView), "single_counter"),
        new FactoryVariant(typeof(ChainTriggerView),
			typeof(TriggerView), "chain"),
        new FactoryVariant(typeof(ClaimTriggerView),
			typeof(TriggerView), "claim_reward"),
        new FactoryVariant(typeof(AssociationTriggerView),
			typeof(TriggerView), "association"),
        new FactoryVariant(typeof(Assets.framework.models.buildings.BuildingLevelEqualRequirement),
			typeof(assets.framework.models.requirement.Requirement), "building_level_equal"),
        new FactoryVariant(typeof(CompositeRewardResultView),
			typeof(RewardResultView), "composite" ),
		new FactoryVariant(typeof(LimitedResourceRewardResultView),
			typeof(RewardResultView), "limited_resource"),
		new FactoryVariant(typeof(LimitedResourceRewardResultView),
			typeof(RewardResultView), "limited_resource_percent"),
		new FactoryVariant(typeof(StaticResourceRewardResultView),
			typeof(RewardResultView), "static_resource"),
		new FactoryVariant(typeof(WrappedRewardResultView),
			typeof(RewardResultView), "random"),
        new FactoryVariant(typeof(StaticResourceRewardResultView),
			typeof(RewardResultView), "random_static_resource"),
        };

			// Both lists go into one call, which runs in the launcher before _config.Init.
			FactoryManager.Instance.CreateFactories(commonTypes, providers);
		}

		/// <summary>
		/// Connects player model events to named server commands through a CommandCatcher on the
		/// given manager. Each Register call gives the command type, the name it is sent under, the
		/// model's event source and the event kind. Builder map "0" is the only builder map wired
		/// here, and LoadCoroutine uses the same key.
		/// </summary>
		private void Commands(CommandManager commandManager, Player player)
		{
			// The catcher wraps the command manager, and each Register below links one model event
			// to one command name.
			CommandCatcher catcher = new CommandCatcher(commandManager);

			var actions = player.Actions;

			// Player actions, the daily bonus and converters each use their ActionEvent.made kind,
			// under "action", "daily_bonus" and "converter".
			catcher.Register<ActionCommand>("action", actions.Event, actions.ActionEvent.made);

			var dailyBonus = player.DailyBonus;

			catcher.Register<DailyBonusActionCommand>(
				"daily_bonus", dailyBonus.Event, dailyBonus.ActionEvent.made);

			var converters = player.Converters;

			catcher.Register<ConverterCommand>("converter", converters.Event, converters.ActionEvent.made);

			// Building events come from two sources: the building templates for collecting and
			// upgrades, and the builder map itself for placing, removing and buying.
			var buildingTemplates = player.BuilderMaps["0"].Buildings;
			var builderMap = player.BuilderMaps["0"];

			catcher.Register<BuildingCollectCommand>("collect_building",
				buildingTemplates.Event, buildingTemplates.BuildingTemplateEvent.Building.DynamicRenewableResourceEvent.collected);

			catcher.Register<BuildingInstantUpgradeCommand>("instant_upgrade_building",
				buildingTemplates.Event, buildingTemplates.BuildingTemplateEvent.Building.upgrade_instant);
			catcher.Register<BuildingSpeedupUpgradeCommand>("speedup_upgrade_building",
				buildingTemplates.Event, buildingTemplates.BuildingTemplateEvent.Building.upgrade_accelerated);
			catcher.Register<BuildingStartUpgradeCommand>("start_upgrade_building",
				buildingTemplates.Event, buildingTemplates.BuildingTemplateEvent.Building.upgrade_started);

			catcher.Register<BuildingPlaceCommand>("move_buildings",
				builderMap.Event, builderMap.BuilderMapEvent.BuildingTemplateEvent.Building.placed);
			catcher.Register<BuildingRemoveCommand>("remove_buildings",
				builderMap.Event, builderMap.BuilderMapEvent.BuildingTemplateEvent.Building.removed);
			catcher.Register<BuildingBuyCommand>("buy_building",
				builderMap.Event, builderMap.BuilderMapEvent.BuildingTemplateEvent.bought);

			// Finishing an upgrade and buying a construction are registered on the builder map's
			// current constructions.
			var currentConstructions = player.BuilderMaps["0"].CurrentConstructions;

			catcher.Register<BuildingCompleteUpgradeCommand>("complete_upgrade_building",
				currentConstructions.Event, currentConstructions.CurrentConstructionEvent.Complete);
			catcher.Register<ConstructionBuyCommand>("construction_buy",
				currentConstructions.Event, currentConstructions.CurrentConstructionEvent.Bought);

			var cells = player.BuilderMaps["0"].Cells;

			catcher.Register<CellPaintCommand>("decal_cell", cells.Event, cells.CellEvent.Painted);

			var pveMaps = player.PveMaps;

			// Battle start, completion and failure are registered once on the PvE map collection,
			// through its zone and battle events.
			catcher.Register<BattleCompleteCommand>("complete_battle",
				pveMaps.Event, pveMaps.PveMapEvent.ZoneEvent.BattleEvent.Completed);
			catcher.Register<BattleFailedCommand>("fail_battle",
				pveMaps.Event, pveMaps.PveMapEvent.ZoneEvent.BattleEvent.Failed);
			catcher.Register<BattleStartCommand>("begin_battle",
				pveMaps.Event, pveMaps.PveMapEvent.ZoneEvent.BattleEvent.Started);

			var balloon = player.Balloons;

			// All four balloon commands use player.Balloons; the last line reads the same
			// collection through player again.
			catcher.Register<BalloonIslandClearCommand>("balloon_island_clear", balloon.Event, balloon.BalloonEvent.IslandCleared);
			catcher.Register<BalloonBattleStartCommand>("balloon_island_battle_start", balloon.Event, balloon.BalloonEvent.BalloonIslandEvent.Started);
			catcher.Register<BalloonGenerateCommand>("balloon_generate", balloon.Event, balloon.BalloonEvent.Generated);
			catcher.Register<BalloonChestOpenCommand>("balloon_chest_open", player.Balloons.Event, player.Balloons.BalloonEvent.ChestOpened);

			var pvpBattle = player.CurrentPvP;

			// pvpBattle.Event is evaluated once here, so these registrations are tied to the
			// battle object that CurrentPvP returns at this point.
			catcher.Register<PvpStartCommand>("begin_pvp", pvpBattle.Event, pvpBattle.PvpBattleEvent.Started);
			catcher.Register<PvpCompleteCommand>("complete_pvp", pvpBattle.Event, pvpBattle.PvpBattleEvent.Completed);
			var achievements = player.Achievements;

			// Claiming an achievement's reward is sent on the trigger's progress event, not on a
			// separate claim event.
			catcher.Register<ClaimAchievementRewardCommand>("achievement_complete",
				achievements.Event, achievements.QuestEvent.TriggerEvent.progress);

			var transactions = player.Transactions;

			catcher.Register<UseAllTransactionCommand>("transaction_use", transactions.Event, transactions.TransactionEvent.UseAll);

			var presents = player.Presents;

			catcher.Register<ReceivePresentCommand>("use_present", presents.Event, presents.PresentEvent.Receive);
			catcher.Register<SendPresentCommand>("send_present", presents.Event, presents.PresentEvent.Send);

			var heroes = player.Heroes;

			catcher.Register<HeroHireCommand>("hero_hire", heroes.Event, heroes.HeroEvent.Hire);
			catcher.Register<HeroBuyCommand>("hero_buy", heroes.Event, heroes.HeroEvent.Buy);
			catcher.Register<HeroUpgradeCommand>("hero_upgrade", heroes.Event, heroes.HeroEvent.Upgrade);
			catcher.Register<HeroSkipUpgradeCommand>("hero_skip_upgrade", heroes.Event, heroes.HeroEvent.SkipUpgrade);
			catcher.Register<HeroSkipCooldownCommand>("hero_skip_cooldown", heroes.Event, heroes.HeroEvent.SkipCooldown);

			var settings = player.Settings;

			// SetLanguage later writes the "language" value to this same Settings object.
			catcher.Register<SettingsChangedCommand>("save_client_data", settings.Event, settings.SettingsEvent.Changed);

			var socialConnect = player.SocialConnect;

			// Changes to social connect data and changes to its token go out under separate names.
			catcher.Register<SocialConnectChangedCommand>("save_social",
				socialConnect.Event, socialConnect.SocialConnectEvent.Changed);
			catcher.Register<SocialConnectChangeTokenCommand>("push_token",
				socialConnect.Event, socialConnect.SocialConnectEvent.ChangedToken);
		}

		/// <summary>
		/// Releases the launcher timers, the polling timer, the state manager and the network
		/// checker. Each field is cleared afterwards, so a second Dispose finds nothing left to
		/// release.
		/// </summary>
		public void Dispose()
		{
			foreach (var timer in _timers)
			{
				timer.Dispose();
			}

			_timers.Clear();

			if (_wwwTimer != null)
			{
				_wwwTimer.Dispose();
			}

			_wwwTimer = null;

			// The state manager exists only once LoadCoroutine has reached that step, hence the
			// check.
			if (_stateManager != null)
			{
				_stateManager.Dispose();
			}

			_stateManager = null;

			if (_networkChecker != null)
			{
				_networkChecker.Dispose();
			}

			_networkChecker = null;
		}

		/// <summary>
		/// Called when the placeholder in _mainChecker completes, meaning the repositories are
		/// ready. It clears the checker and puts a new placeholder in place so a later
		/// LoadPrimaryResource can start a new load, then runs the next stage. callback fires right
		/// after Run returns, before Run's deferred work has run.
		/// </summary>
		private void OnFinalInitialization(Action callback)
		{
			_fakeComplete = new Fake();
			_mainChecker = null;
			Run();
			callback();
		}

		/// <summary>
		/// Entry point of start-up. It creates the network checker and a config that is given
		/// LoadReferencesRemote. Then, unless a load is already pending, it makes _mainChecker wait
		/// on the placeholder and hands a JsonResource for the asset bundle base URL to
		/// _config.LoadMethod. The callback is passed on to OnFinalInitialization and runs once the
		/// reference data is in _repositories.
		/// </summary>
		public void LoadPrimaryResource(Action callback)
		{
			GameLogger.Log("Game starts at " + assets.framework.models.time.TimeValue.GetUnixTime());

			_networkChecker = new NetworkChecker();
			// IosConfig receives LoadReferencesRemote as its load method; the load itself begins
			// only when _config.LoadMethod is called below.
			_config = new IosConfig(LoadReferencesRemote);

			// While _mainChecker is set, another call starts no new load, and that call's callback
			// is not kept.
			if (_mainChecker == null)
			{
				// The checker's completion delegate captures this call's callback.
				_mainChecker = ProgressChecker.Create(delegate
				{
					OnFinalInitialization(callback);
				});

				// The placeholder is the checker's only item; the resource below is not added to
				// it. Completion therefore waits for the repositories to be built, not just for
				// the list to download.
				_mainChecker.Add(_fakeComplete);

				// Created with the asset bundle base URL; the load method then loads the list or
				// pack file into it.
				JsonResource repositoriesList = new JsonResource(_config.AssetbundleBaseUrl);

				_config.LoadMethod(repositoriesList);
			}
		}

		/// <summary>
		/// Builds the repositories from separate JSON files. A list file is loaded in which each
		/// entry maps a repository name to a file, and every file is loaded and tracked by an inner
		/// checker. When all are in, their dictionaries are combined under their names into one
		/// RawNode, _repositories is set, and the placeholder is completed.
		/// </summary>
		private void LoadReferencesLocal(JsonResource repositoriesList)
		{
			repositoriesList.LoadWWW(false,true, "references_totemrush.json");
			ProgressChecker
				.Create(delegate
				{
					Dictionary<string, JsonResource> loadersDictionary = new Dictionary<string, JsonResource>();
					// Inner checker over the per-repository resources. Its delegate builds the
					// combined node and is created before the resources are added.
					ProgressChecker checker = ProgressChecker.Create(delegate
					{
						Dictionary<string, object> repositories = new Dictionary<string, object>();

						foreach (var pair in loadersDictionary)
						{
							// Each repository keeps the key it had in the list, so a list entry
							// "x" becomes repositories["x"].
							repositories[pair.Key] = pair.Value.RawNode.Dictionary;
						}

						_repositories = new Repositories(new assets.framework.core.repositories.RawNode(repositories));
						_fakeComplete.ForceComplete();
					});

					// The keys come from a dictionary, so the Add into loadersDictionary never
					// meets a duplicate key.
					foreach (var pair in repositoriesList.RawNode.Dictionary)
					{
						JsonResource jsonResource = new JsonResource(_config.AssetbundleBaseUrl);
						// Each list value is turned into a file name with ToString.
						jsonResource.LoadWWW(false, pair.Value.ToString());
						checker.Add(jsonResource);
						loadersDictionary.Add(pair.Key, jsonResource);
					}
					// The list resource is unloaded once its entries have been read; from here on
					// only the inner resources are needed.
					repositoriesList.TryUnload();
				},
				repositoriesList);
		}

		/// <summary>
		/// Remote variant. It loads a small pack descriptor, reads the URL from its "references"
		/// field, loads that data as one resource, and builds _repositories from its RawNode. Each
		/// ProgressChecker.Create call here is given the resource that its delegate reads.
		/// </summary>
		private void LoadReferencesRemote(JsonResource repositoriesList)
		{
			// The current Unix time is appended as a query string, so the URL differs on every
			// start and an HTTP cache cannot answer it with an older copy.
			repositoriesList.LoadWWW(false, true, "references_pack.json?" + assets.framework.models.time.TimeValue.GetUnixTime());
			ProgressChecker.Create(delegate
			{
				// The descriptor's "references" field holds the URL of the actual reference data.
				string url = repositoriesList.RawNode.GetString("references");
				ReferencesDataResource repositoriesData = new ReferencesDataResource(_config.AssetbundleBaseUrl);

				repositoriesData.LoadWWW(false, true, url);

				ProgressChecker.Create(delegate
				{
					// _repositories is assigned before ForceComplete because completing the
					// placeholder leads on to OnFinalInitialization and Run, which use it. The
					// data resource is unloaded only after that.
					_repositories = new Repositories(repositoriesData.RawNode);
					_fakeComplete.ForceComplete();
					repositoriesData.TryUnload();
				}, repositoriesData);

				// The descriptor is unloaded once its URL has been read.
				repositoriesList.TryUnload();
			}, repositoriesList);
		}
	}
}
