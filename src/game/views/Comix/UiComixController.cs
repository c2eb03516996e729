/*
 * Plays a comic strip as a full-screen view and then moves on. Init reads the open parameters
 * (next screen, sounds, fade style) and starts loading tutorial bundles in the background. For an
 * active comic it then builds the continue button and starts PlayComixAnimations; an inactive
 * comic goes straight to ProcessShowScreen. The animation coroutine fades each panel in and holds
 * it, then waits for both the bundle load and a continue click. After that, ProcessShowScreen
 * either opens the next screen or fades the comic out and destroys the window. The click handlers,
 * the bundle callback and the coroutines share _continueClicked, _skipFrame and _bundlesLoaded.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.AssetLib;
using Assets.game.Components;
using Assets.game.stateManager.display;
using Assets.game.modelsView.content;
using Assets.game.modelsView.conversations;
using Assets.game.modelsView.social;
using Assets.game.modelsView.comix;
using Assets.game.modelsView.tutorials;
using Assets.game.views.Buttons;
using Assets.game.views.Dialogs;
using UnityEngine;

namespace Assets.game.views.Comix
{
	public class UiComixController : UiView
	{
		/// <summary>
		/// These lists run in parallel per frame. PlayComixAnimations reads SortingOrder[i] and
		/// Delays[i] for frame i without a bounds check, so both need at least as many entries as
		/// ComixFrames. Sounds may be shorter, and an empty entry means no sound.
		/// </summary>
		public List<GameObject> ComixFrames = new List<GameObject>();
		public List<int> SortingOrder = new List<int>();
		public List<float> Delays = new List<float>();
		public List<string> Sounds = new List<string>();

		public GameObject ContinueButtonPlacer;
		public GameObject Background;

		/// <summary>
		/// Passed to every frame's ComixFrameController.Init together with that frame's sorting
		/// order.
		/// </summary>
		public float ScaleModifier;

		public GameObject TextLoading;

		private GameObject _continueButton;

		private bool _skipFrame;
		/// <summary>
		/// Filled in InitializeParams; StopSounds stops each of these when the comic fades out.
		/// </summary>
		private List<string> _soundsToStop = new List<string>();

		private bool _fadeOutHide;
		private bool _continueClicked;
		private string _nextScreen;

		/// <summary>
		/// Set once the tutorial bundles have loaded, or immediately when there is nothing to load;
		/// the comic cannot be left until it is true.
		/// </summary>
		private bool _bundlesLoaded;
		/// <summary>
		/// Records that a press began, so that a later release counts as a click in
		/// OnContinuePressed.
		/// </summary>
		private bool _buttonPressed;

		private List<SpriteRenderer> _allSprites = new List<SpriteRenderer>();
		private List<TextMesh> _allDescriptionLables = new List<TextMesh>();

		protected override void Init()
		{
			// Param may be null when the view is opened with no parameters. In that case no next
			// screen is set and the comic closes itself at the end.
			if(Param != null)
			{
				InitializeParams();
			}

			//Fetching bundles for following views
			if(StateManager.TutorialDirector.IsEnabled)
			{
				TutorialTriggerView tutorialTriggerView = StateManager.TutorialDirector.CurrentTriggerView;

				if (tutorialTriggerView != null && tutorialTriggerView.Bundles.Count > 0)
				{
					// The callback only flips the flag; PlayComixAnimations polls it every frame
					// after the last panel.
					AssetManager.LoadBundles(tutorialTriggerView.Bundles, (loaded) => {
							_bundlesLoaded = true;
						},
						false, true
					);
				}
				else
				{
					_bundlesLoaded = true;
				}
			}
			else
			{
				_bundlesLoaded = true;
			}

			// Id selects this comic's view data, and IsActive decides between playing it and
			// moving on at once.
			ComixView comixView = StateManager.Views.ComixesView[Id];
			if (comixView.IsActive)
			{
				ContentView buttonContent = StateManager.Views.ContentsView["comix_next_button"];
				var buttonTemplate = AssetManager.LoadAsset(buttonContent.Prefab, buttonContent.Path, buttonContent.Extension,
					buttonContent.Source, typeof(GameObject), (obj) => { }, false) as GameObject;
				_continueButton = NGUITools.AddChild(ContinueButtonPlacer, buttonTemplate);

				UIEventListener.Get(_continueButton).onClickCustom = OnContinueClicked;
				UIEventListener.Get(_continueButton).onPress = OnContinuePressed;
                
				// The whole background acts as a second continue button.
				UIEventListener.Get(Background).onClickCustom = OnContinueClicked;
				UIEventListener.Get(Background).onPress = OnContinuePressed;

				// Stays hidden until the opening vignette fade in PlayComixAnimations finishes.
				_continueButton.SetActive(false);
				TextLoading.SetActive(false);

				foreach (GameObject frame in ComixFrames)
				{
					frame.SetActive(false);
				}

				StartCoroutine(PlayComixAnimations());
			}
			else
			{
				// Nothing is played, so the window hands over with no fade (instant = true).
				ProcessShowScreen(true);
			}
		}

		private void InitializeParams()
		{
			if (Param.ContainsKey("nextScreen"))
			{
				_nextScreen = (string)Param["nextScreen"];
			}

			if (Param.ContainsKey("fadeOutHide"))
			{
				_fadeOutHide = (bool)Param["fadeOutHide"];
			}

			if (Param.ContainsKey("stop_all_sounds"))
			{
				StateManager.SoundManager.StopAllFxSounds();
			}

			if (Param.ContainsKey("fade_out_sound"))
			{
				// The music is faded only when the battle track is playing.
				if (StateManager.SoundManager.CheckIfPlaying("battle"))
				{
					StateManager.SoundManager.SoundFadeOut(1f);
				}
			}

			if (Param.ContainsKey("play_fx_sound"))
			{
				// Sounds started here are also queued for StopSounds so that they end with the
				// comic.
				StateManager.SoundManager.PlayFxSound((string) Param["play_fx_sound"], ChannelType.Center, LoopType.None, -1);
				_soundsToStop.Add((string) Param["play_fx_sound"]);
			}

			if (Param.ContainsKey("stop_fx_sound_on_close"))
			{
				_soundsToStop.Add((string)Param["stop_fx_sound_on_close"]);
			}

			if (Param.ContainsKey("play_fx_sound_looped"))
			{
				// Started only if not already playing, so reopening a comic does not layer a
				// second copy. It is not queued for StopSounds, so it keeps playing after the
				// comic closes.
				if (!StateManager.SoundManager.CheckIfPlaying((string) Param["play_fx_sound_looped"]))
				{
					StateManager.SoundManager.PlayFxSound((string) Param["play_fx_sound_looped"],
						ChannelType.Center, LoopType.CrossFade);
				}
			}

			if (Param.ContainsKey("play_sound"))
			{
				StateManager.SoundManager.CrossFadePlaySound((string) Param["play_sound"], LoopType.CrossFade);
				// "builder" is left out of the stop list; StopSounds fades it out over 2 seconds
				// instead of cutting it.
				if ((string) Param["play_sound"] != "builder")
				{
					_soundsToStop.Add((string) Param["play_sound"]);
				}
			}
		}

		/// <summary>
		/// Ends the current panel's hold early. PlayComixAnimations clears the flag after each
		/// panel, so one call skips one hold.
		/// </summary>
		public void SkipFrame()
		{
			_skipFrame = true;
		}

		public void OnContinuePressed(GameObject go, bool pressed)
		{
			if (pressed)
			{
				_buttonPressed = true;
			}

			// A release counts only if a press was seen first. Because _buttonPressed is never
			// cleared, later releases also reach OnContinueClicked, which ignores repeats.
			if (!pressed && _buttonPressed)
			{
				OnContinueClicked();
			}
		}

		public void OnContinueClicked(GameObject go = null)
		{
			// Only the first click acts. PlayComixAnimations watches _continueClicked to cut fades
			// and holds short and to leave its final wait.
			if(_continueClicked)
			{
				return;
			}
            
			_continueClicked = true;

			// Uses _continueButton, which Init creates only for an active comic; that is also the
			// only case where these handlers are wired.
			_continueButton.GetComponent<UiButtonScaler>().enabled = false;
			Animator buttonAnimator = _continueButton.GetComponent<Animator>();
			if (buttonAnimator)
			{
				buttonAnimator.SetTrigger("Disappear");
			}
		}

		private IEnumerator ShowNextScreenCoroutine()
		{
			var  fadeOutTimeCurrent = 0f;     //Current time of fade out, by time it's gonna be reduced
			var  fadeOutTime        = 1f;     //Full time, needed for fade out

			Renderer backRenderer = Background.GetComponent<Renderer>();

			RefreshSpritesData();

			//Fade out comix frames
			while (fadeOutTimeCurrent <= fadeOutTime)
			{
				foreach (SpriteRenderer item in _allSprites)
				{
					Color itemColor = item.color;
					// Sprites reach zero alpha at 30% of the fade, which is 0.3 s; at 0.15 s,
					// alpha is 1 - 0.15/0.3 = 0.5. The rest of the second only moves the vignette.
					itemColor.a = (1 - fadeOutTimeCurrent / (fadeOutTime * 0.3f));
					item.color = itemColor;
				}

				// Vignette power rises from 150 at t = 0 to 300 at t = 1 s.
				backRenderer.material.SetFloat("_VignettePower", (0.5f + fadeOutTimeCurrent / fadeOutTime * 0.5f) * 300);

				//Incrementing fade out time
				fadeOutTimeCurrent += Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}

			StateManager.Display.Vignette.ShowVignetteInstant();
			ShowNextScreen();
		}

		private void ShowNextScreen(string screenName = "")
		{
			// An explicit screen name overrides the one taken from Param.
			if (!string.IsNullOrEmpty(screenName))
			{
				_nextScreen = screenName;
			}

			Dictionary<string, object> param = 	new 	Dictionary<string, object>();

			// Both branches copy values straight from Param, so a comic leading to these screens
			// must be opened with those keys (battle, zone, prevBattleScore, or pveMap and
			// battleView). Any other target gets an empty parameter set.
			if (_nextScreen == "UIMapScreenView")
			{
				param.Add("passedBattle",	Param["battle"]);
				param.Add("passedBattleZone",	Param["zone"]);
				param.Add("prevBattleScore", Param["prevBattleScore"]);
				param.Add("isVictory",true);
				param.Add("showWithFadeIn",true);
			} else if (_nextScreen == "UIPvEScreenView")
			{
				param.Add("pveMap",	Param["pveMap"]);
				param.Add("zone",	Param["zone"]);
				param.Add("battle", Param["battle"]);
				param.Add("battleView",	Param["battleView"]);
				param.Add("prevScore", 0);
				param.Add("tutorial",	true);
				param.Add("isVignette",	true);
			}

			//Showing next screen, by default it's vicViewScreen
			StateManager.Display.ShowScreen(_nextScreen, param);
			
			// The comic window is removed right after the next screen is requested.
			DestroyWindow();
		}

		private IEnumerator PlayComixAnimations()
		{
			Renderer backRenderer = Background.GetComponent<Renderer>();
			//Reduce vignette quickly
			float fadeTime = 0.5f;
			float fadeAmount = 0.5f;

			// Runs while fadeAmount > 0.25, which takes about 0.25 s; over that time the power
			// goes from 150 (0.5 / 0.5 × 150) down toward 75.
			while (fadeAmount > fadeTime * 0.5f)
			{
				backRenderer.material.SetFloat("_VignettePower",(fadeAmount / fadeTime) * 150);
				fadeAmount -= Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}

			_continueButton.SetActive(true);
			_continueButton.GetComponent<UiButtonScaler>().enabled = true;
			_continueButton.GetComponent<Animator>().SetTrigger("Appear");
			
			BoxCollider backgroundBoxCollider = Background.GetComponent<BoxCollider>();
			backgroundBoxCollider.enabled = false;
			backgroundBoxCollider.enabled = true;

			int id = 0;
			foreach (var frame in ComixFrames)
			{
				// Passing true includes inactive children, since the frame itself is still
				// inactive at this point. Alpha is zeroed before SetActive so the panel does not
				// flash at full opacity.
				var sprites = frame.GetComponentsInChildren<SpriteRenderer>(true);

				foreach (SpriteRenderer item in sprites)
				{
					Color itemColor = item.color;
					itemColor.a = 0;
					item.color = itemColor;
				}

				Animator animator = frame.GetComponent<Animator>();
				frame.SetActive(true);

				var comixFrameController = frame.GetComponent<ComixFrameController>();
				comixFrameController.Init(StateManager, SortingOrder[id], ScaleModifier);

				animator.enabled = true;

				if (Sounds.Count > id && Sounds[id] != string.Empty)
				{
					StateManager.SoundManager.PlayFxSound(Sounds[id], ChannelType.Center, LoopType.None, -1);
				}

				float fadeInTimeCurrent = 0;
				float fadeInTime = 0.25f;
				// Each panel fades in over 0.25 s unless a continue click cuts it short; the loop
				// after this one forces alpha to 1 in either case.
				while (fadeInTimeCurrent <= fadeInTime && !_continueClicked)
				{
					foreach (SpriteRenderer item in sprites)
					{
						Color itemColor = item.color;
						itemColor.a = fadeInTimeCurrent / fadeInTime;
						item.color = itemColor;
					}

					//Incrementing fade in time
					fadeInTimeCurrent += Time.deltaTime;
					yield return new WaitForEndOfFrame();
				}
                
				foreach (SpriteRenderer item in sprites)
				{
					Color itemColor = item.color;
					itemColor.a = 1;
					item.color = itemColor;
				}

				fadeInTimeCurrent = 0;
				// This is the panel's hold time, ended early by SkipFrame or a continue click.
				// Once continue has been clicked, the remaining panels are shown with no fade and
				// no hold.
				fadeInTime = Delays[id];

				while (fadeInTimeCurrent <= fadeInTime && !_skipFrame && !_continueClicked)
				{
					//Incrementing fade in time
					fadeInTimeCurrent += Time.deltaTime;
					yield return new WaitForEndOfFrame();
				}

				_skipFrame = false;

				id++;

			}

			// Exits only when the bundles are loaded and continue has been clicked, so a click
			// made before the bundles finish waits here.
			while (!_bundlesLoaded || !_continueClicked)
			{
				yield return new WaitForEndOfFrame();
			}
			
			foreach (var comixFrame in ComixFrames)
			{
				Animator animator = comixFrame.GetComponent<Animator>();
				animator.enabled = false;
			}

			ProcessShowScreen();
		}

		private void ProcessShowScreen(bool instant = false)
		{
			// With a next screen, the comic always hands over through ShowNextScreen; without one,
			// it only closes itself over whatever screen is current.
			if (!string.IsNullOrEmpty(_nextScreen))
			{
				if (instant)
				{
					ShowNextScreen();
				}
				else
				{
					StartCoroutine(ShowNextScreenCoroutine());
				}
			}
			else
			{
				UiScreenView screenView = StateManager.Display.CurrentScreen;

				UiMainScreenView mainScreen = screenView as UiMainScreenView;
				// The main screen gets FirstAppear whenever no next screen is set, whichever of
				// the paths below follows.
				if (mainScreen)
				{
					mainScreen.FirstAppear();
				}

				if (instant)
				{
					// An inactive comic over the tutorial screen hops on to the battle, as
					// HideWButtonDisappear does after a shown one.
					if (screenView is UiTutorialScreenView)
						ShowNextScreen("UIPvEScreenView");
					else
						DestroyWindow();
				}
				else if (_fadeOutHide)
				{
					StartCoroutine(FadeOutHide());
				}
				else
				{
					StartCoroutine(HideWButtonDisappear());
				}
			}
		}

		private IEnumerator HideWButtonDisappear()
		{
			StopSounds();
			RefreshSpritesData();
			var  fadeOutTimeCurrent	= 0f;     //Current time of fade out, by time it's gonna be reduced
			var  fadeOutTime		= 1f;     //Full time, needed for fade out
			
			Renderer backRenderer = Background.GetComponent<Renderer>();

			//Fade out comix frames
			while(fadeOutTimeCurrent <= fadeOutTime)
			{
				foreach (SpriteRenderer item in _allSprites)
				{
					Color itemColor = item.color;
					// Here the sprites fade linearly over the full second (alpha is 0.5 at 0.5 s),
					// unlike the 0.3 s fade used before a screen switch.
					itemColor.a = 1 - fadeOutTimeCurrent / fadeOutTime;
					item.color = itemColor;
				}
				backRenderer.material.SetFloat("_VignettePower",(0.5f + fadeOutTimeCurrent / fadeOutTime * 0.5f) * 300);
				//Incrementing fade out time
				fadeOutTimeCurrent += Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}

			//Hack, re-showing view if tutorial screen
			var screenView = StateManager.Display.CurrentScreen;
			UiTutorialScreenView tutorialScreen = screenView as UiTutorialScreenView;
			if (tutorialScreen)
			{
				ShowNextScreen("UIPvEScreenView");
			}

			StateManager.Display.Vignette.ShowVignetteInstant();
			// Pauses 0.5 s after showing the vignette before the window is destroyed.
			yield return new WaitForSeconds(0.5f);
			DestroyWindow();
		}

		private IEnumerator FadeOutHide()
		{
			StopSounds();
			RefreshSpritesData();

			var fadeOutTimeCurrent = 0f;     //Current time of fade out, by time it's gonna be reduced
			// A three-second fade. Sprites and description labels reach zero alpha at 0.9 s (1 -
			// t/0.9), and they stop being updated after about 0.99 s. The vignette drops from 150
			// to 0 over the full 3 s.
			var fadeOutTime = 3f;     //Full time, needed for fade out
			
			Renderer backRenderer = Background.GetComponent<Renderer>();

			//Fade out comix frames
			while(fadeOutTimeCurrent <= fadeOutTime)
			{
				if (fadeOutTimeCurrent <= fadeOutTime * 0.33f)
				{
					foreach (SpriteRenderer item in _allSprites)
					{
						Color itemColor = item.color;
						itemColor.a = (1 - fadeOutTimeCurrent / (fadeOutTime * 0.3f));
						item.color = itemColor;
					}
					
					// Only this fade touches the description labels; the other fades leave the
					// label colours unchanged.
					foreach (TextMesh descriptionLable in _allDescriptionLables)
					{
						Color itemColor = descriptionLable.color;
						itemColor.a = (1 - fadeOutTimeCurrent / (fadeOutTime * 0.3f));
						descriptionLable.color = itemColor;
					}
				}
				
				backRenderer.material.SetFloat("_VignettePower",(1 - fadeOutTimeCurrent / fadeOutTime) * 150.0f);
				//Incrementing fade out time
				fadeOutTimeCurrent += Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
			
			DestroyWindow();
		}

		private void RefreshSpritesData()
		{
			// The lists are rebuilt on each call, so frames or sprites added since the last call
			// are picked up.
			_allSprites = new List<SpriteRenderer>();
			_allDescriptionLables = new List<TextMesh>();
			
			foreach (var comixFrame in ComixFrames)
			{
				var comixSprites = comixFrame.GetComponentsInChildren<SpriteRenderer>(true);
				foreach (SpriteRenderer item in comixSprites)
				{
					_allSprites.Add(item);
				}

				{
					// Every frame needs a ComixFrameController; a frame whose controller has no
					// description label simply adds nothing.
					TextMesh label = comixFrame.GetComponent<ComixFrameController>().DescriptionLabel;
					if(label != null)
						_allDescriptionLables.Add(label);
				}
			}

		}

		private void StopSounds()
		{
			foreach (var item in _soundsToStop)
			{
				StateManager.SoundManager.StopSound(item);
			}
			
			// Handles the "builder" sound, which InitializeParams keeps out of _soundsToStop.
			if (StateManager.SoundManager.CheckIfPlaying("builder"))
			{
				StateManager.SoundManager.SoundFadeOut(2.0f);
			}
		}

		public void DestroyWindow()
		{
			// Every exit path of the comic ends here, so autorotation is re-enabled however the
			// comic closes.
			ScreenInfo.EnableAutorotate(true);
			DoDestroy(true);
		}
	}
}
