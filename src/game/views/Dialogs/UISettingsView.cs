/*
 * Builds the settings dialog: a title, a flag for the current language, a hidden grid of language
 * flags, music and effects toggle buttons, and two social panels. Init runs these steps in a fixed
 * order and then shows one panel or the other, depending on whether the social service is of type
 * Vk and connected. The flag picture and the language list both look up content under the
 * lower-cased language code followed by "_flag_image". Choosing a language stores the upper-cased
 * code in Localization and the player's settings, moves the glow to the chosen item, and
 * UpdateView re-reads every localized label. The connection-status handler is added in Init and
 * removed in OnDestroyed, which also destroys both social panels.
 */
using System;
using System.Collections.Generic;
using Assets.game.Components;
using Assets.game.Components.SocialAuth;
using Assets.game.views.Buttons;
using Assets.game.views.Settings;
using Assets.game.views.Widgets;
using Assets.framework.models.social_connect;
using Assets.game.logger;
using Assets.game.modelsView.content;
using UnityEngine;

namespace Assets.game.views.Dialogs
{
	public class UISettingsView : UiDialogController
	{
		/// <summary>
		/// Shown only when the service is of type Vk and connected; BaseConnectedController is
		/// shown in every other case, so exactly one of the two is active.
		/// </summary>
		public UISettingsButtonController VkConnectedController;
		public UISettingsButtonController BaseConnectedController;

		public UISprite CurrentFlag;

		public GameObject SelectLanguageObject;
		public UIGrid SelectLanguagesGrid;

		public UIWidget MusicButtonPlacer;
		public UIWidget SoundButtonPlacer;
		public UIWidget FullscreenButtonPlacer;

		public TweenScale LanguagesGridTween;
		/// <summary>
		/// Filled in InitLanguages, holding one item per language that has flag content;
		/// ChangeLanguage walks it to move the glow.
		/// </summary>
		private readonly List<UiLanguageView> _languagelist = new List<UiLanguageView>();

		private UiButtonTextController _musicButtonView;
		private UiButtonTextController _soundButtonView;

		private ISocialService _socialService;

		protected override void Init()
		{
			base.Init();

			DialogBackground.TitleLabel.text = Localization.Get("ui-settings-title");
			UpdateFlag();
			InitLanguages();
			InitButtons();

			// The service must be stored before OnUpdateSocialObject runs, because that method
			// reads its Type and IsConnected; the direct call sets the panels' visibility before
			// any status event arrives.
			_socialService = this.StateManager.SocialServices.SocialService;
			OnUpdateSocialObject(false);
			_socialService.OnChangeConnectionStatus += OnUpdateSocialObject;
		}

		private void InitButtons()
		{
			CurrentFlag.GetComponent<UiButtonController>().Init(StateManager);

			var placer = MusicButtonPlacer.GetComponent<ButtonPlacer>();
			// The prefab name comes from the placer, as "button_" + ButtonSize + "_" + ButtonType,
			// so each placer picks its own button look.
			_musicButtonView = StateManager.Display.AddChild(MusicButtonPlacer.gameObject, "button_" + placer.ButtonSize + "_" + placer.ButtonType, true, false).GetComponent<UiButtonTextController>();
			_musicButtonView.Init(StateManager, placer);
			// Green with the ON text means the music is not muted; the second argument to
			// Localization.Get is the fallback text.
			_musicButtonView.ChangeState(!StateManager.SoundManager.IsMuteSound ? ButtonColor.Green : ButtonColor.Red);
			_musicButtonView.TextLabel.text = !StateManager.SoundManager.IsMuteSound ? Localization.Get("ui-settings-button_on", "Button ON") : Localization.Get("ui-settings-button_off", "Button OFF");

			UIEventListener.Get(_musicButtonView.gameObject).onClickCustom += OnMusicClicked;
			placer = SoundButtonPlacer.GetComponent<ButtonPlacer>();
			_soundButtonView = StateManager.Display.AddChild(SoundButtonPlacer.gameObject, "button_" + placer.ButtonSize + "_" + placer.ButtonType, true, false).GetComponent<UiButtonTextController>();
			_soundButtonView.Init(StateManager, placer);
			_soundButtonView.ChangeState(!StateManager.SoundManager.IsMuteFxSound ? ButtonColor.Green : ButtonColor.Red);
			_soundButtonView.TextLabel.text = !StateManager.SoundManager.IsMuteFxSound ? Localization.Get("ui-settings-button_on", "Button ON") : Localization.Get("ui-settings-button_off", "Button OFF");
			UIEventListener.Get(_soundButtonView.gameObject).onClickCustom += OnSoundClicked;

			VkConnectedController.Init(StateManager);
			BaseConnectedController.Init(StateManager);
		}

		private void InitLanguages()
		{
			// The picker is switched on while items are added, because GetComponentInChildren
			// skips inactive objects. It is switched off again at the end, so the picker starts
			// closed.
			SelectLanguageObject.SetActive(true);

			for (var i = 0; i < Localization.knownLanguages.Length; i++)
			{
				// Both codes are lower-cased, so a current "EN" matches a known "en".
				var currentLanguage = Localization.language.ToLower();
				var languageKey = Localization.knownLanguages[i].ToLower();
				var flagName = languageKey + "_flag_image";

				// Languages without flag content are skipped, so the grid can hold fewer items
				// than knownLanguages.
				if (StateManager.Views.ContentsView.Exist(flagName))
				{
					var go = StateManager.Display.AddChild(SelectLanguagesGrid.gameObject, "language_flag", false, false);
					var item = go.GetComponentInChildren<UiLanguageView>();
					item.Init(StateManager, Localization.knownLanguages[i]);
					item.Glow.SetActive(languageKey == currentLanguage);
					item.OnSelectLanguageAction += ChangeLanguage;
					_languagelist.Add(item);
				}
			}

			SelectLanguageObject.SetActive(false);
		}

		/// <summary>
		/// The bool argument is ignored; visibility is always worked out again from the service
		/// itself.
		/// </summary>
		private void OnUpdateSocialObject(bool b)
		{
			var isVkConnected = _socialService.Type == TypeSocial.Vk && _socialService.IsConnected();
			VkConnectedController.SetActiveController(isVkConnected);
			BaseConnectedController.SetActiveController(!isVkConnected);
		}

		/// <summary>
		/// Runs after a language change and refreshes texts only; the button colours stay as they
		/// are, because the mute state has not changed.
		/// </summary>
		private void UpdateView()
		{
			UpdateFlag();
			DialogBackground.TitleLabel.text = Localization.Get("ui-settings-title", "");
			_soundButtonView.TextLabel.text = !StateManager.SoundManager.IsMuteFxSound ? Localization.Get("ui-settings-button_on", "Button ON") : Localization.Get("ui-settings-button_off", "Button OFF");
			_musicButtonView.TextLabel.text = !StateManager.SoundManager.IsMuteSound ? Localization.Get("ui-settings-button_on", "Button ON") : Localization.Get("ui-settings-button_off", "Button OFF");

			VkConnectedController.UpdateView();
			BaseConnectedController.UpdateView();
		}

		private void UpdateFlag()
		{
			// Uses the indexer with no Exist check, as InitLanguages has, so it expects the
			// current language to have a "<code>_flag_image" entry.
			var cv = StateManager.Views.ContentsView[Localization.language.ToLower() + "_flag_image"];
			CurrentFlag.atlas = StateManager.Display.LoadAtlas(cv);
			CurrentFlag.spriteName = cv.Sprite;
		}

		/// <summary>
		/// Toggles the picker. When it is open, the Y scale goes from 1 to 0 and a one-shot finish
		/// handler hides the object. When it is closed, the object is switched on first so the
		/// tween is visible, and the scale goes from 0 to 1. Both directions take 0.25 seconds.
		/// </summary>
		public void OpenLanguageDialog()
		{
			if (SelectLanguageObject.activeSelf)
			{
				LanguagesGridTween.from = Vector3.one;
				LanguagesGridTween.to = new Vector3(1.0f, 0, 1.0f);
				LanguagesGridTween.duration = 0.25f;
				LanguagesGridTween.animationCurve = new AnimationCurve(new Keyframe(0, 0, -0.5f, -0.5f), new Keyframe(0.55f, 0, 1f, 1f), new Keyframe(1, 1, 0, 0));
				LanguagesGridTween.AddOnFinished(() => SelectLanguageObject.SetActive(false), true);
			}
			else
			{
				SelectLanguageObject.SetActive(true);
				LanguagesGridTween.from = new Vector3(1.0f, 0, 1.0f);
				LanguagesGridTween.to = Vector3.one;
				LanguagesGridTween.duration = 0.25f;
				LanguagesGridTween.animationCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.55f, 1, 0.5f, 0.5f), new Keyframe(1, 1, -0.5f, -0.5f));
			}

			// Resetting before playing makes the tween start from the newly set from value on
			// every call.
			LanguagesGridTween.ResetToBeginning();
			LanguagesGridTween.PlayForward();
		}

		private void ChangeLanguage(string language)
		{
			// Only a real change of language is stored and redrawn, but in every case the picker
			// is closed at the end.
			if (Localization.language != null && Localization.language != language)
			{
				Localization.language = language.ToUpper();
				StateManager.Player.Settings.SetValue("language", language.ToUpper());

				foreach (var item in _languagelist)
				{
					// Compares item.Language with the argument exactly as it was passed, without
					// changing case.
					item.Glow.SetActive(item.Language == language);
				}

				UpdateView();
			}

			SelectLanguageObject.SetActive(false);
		}

		private void OnMusicClicked(GameObject go)
		{
			// Flips the mute flag first; the colour and label are then read from the new state, so
			// the two always agree with the sound manager.
			StateManager.SoundManager.SetMuteSound(!StateManager.SoundManager.IsMuteSound);
			_musicButtonView.ChangeState(!StateManager.SoundManager.IsMuteSound ? ButtonColor.Green : ButtonColor.Red);
			_musicButtonView.TextLabel.text = !StateManager.SoundManager.IsMuteSound ? Localization.Get("ui-settings-button_on", "Button ON") : Localization.Get("ui-settings-button_off", "Button OFF");
		}

		private void OnSoundClicked(GameObject go)
		{
			// The same flip-then-redraw order as OnMusicClicked, but for the effects mute flag.
			StateManager.SoundManager.SetMuteFxSound(!StateManager.SoundManager.IsMuteFxSound);
			_soundButtonView.ChangeState(!StateManager.SoundManager.IsMuteFxSound ? ButtonColor.Green : ButtonColor.Red);
			_soundButtonView.TextLabel.text = !StateManager.SoundManager.IsMuteFxSound ? Localization.Get("ui-settings-button_on", "Button ON") : Localization.Get("ui-settings-button_off", "Button OFF");
		}

		protected override void OnDestroyed()
		{
			base.OnDestroyed();

			// _socialService is set only late in Init, so it can still be null here; the check
			// guards the unsubscribe.
			if (_socialService != null)
			{
				_socialService.OnChangeConnectionStatus -= OnUpdateSocialObject;
			}

			VkConnectedController.DestroyController();
			BaseConnectedController.DestroyController();
		}
	}
}
