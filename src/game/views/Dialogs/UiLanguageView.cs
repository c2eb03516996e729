/*
 * One selectable language entry. Init stores the language code and loads its flag sprite from the
 * content key "<lowercase code>_flag_image". It also sets the localized name key and hooks clicks,
 * so OnSelectLanguage passes the code to OnSelectLanguageAction when that is set.
 */
using Assets.game.stateManager;
using Assets.game.views.Buttons;
using UnityEngine;


namespace Assets.game.views.Dialogs
{
	public class UiLanguageView : MonoBehaviour
	{
		public UISprite FlagSprite;
		public UILocalize LanguageLocalize;
		public GameObject Glow;
		public UiButtonController ButtonController;
	
		[HideInInspector]
		public string Language;

		public System.Action<string> OnSelectLanguageAction;

		public void Init(StateManager stateManager, string language)
		{

			Language = language;
			ButtonController.Init(stateManager);

			var view = stateManager.Views.ContentsView[Language.ToLower() + "_flag_image"];
			FlagSprite.atlas = stateManager.Display.LoadAtlas(view);
			FlagSprite.spriteName = view.Sprite;

			LanguageLocalize.key = "ui-settings-language_" + Language.ToLower();

			UIEventListener.Get(gameObject).onClickCustom += OnSelectLanguage;
		}
		
		public void OnSelectLanguage(GameObject go)
		{
			if (OnSelectLanguageAction != null)
				OnSelectLanguageAction(Language);
		}
	}


}
