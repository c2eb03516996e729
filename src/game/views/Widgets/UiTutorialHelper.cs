/*
 * Builds a tutorial helper screen. Show loads the tutorial window prefab named by a content key
 * and places it under TutorialWindowPlacer. It then adds the shared description window with
 * localized text and plays the appear animation. The first Continue click runs OnCloseAction and
 * plays the hide animation, and DestroyWindow removes the whole helper object.
 */
using Assets.AssetLib;
using Assets.game.modelsView.content;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Widgets
{
	public class UiTutorialHelper : MonoBehaviour
	{
		public GameObject TutorialWindowPlacer;
		public GameObject DescriptionWindowPlacer;

		public System.Action OnCloseAction;

		private StateManager _stateManager;
		private bool _isContinueClicked;

		public void Show(StateManager stateManager, string tutorialWindowDescr, string descriptionText, bool firstTime = true)
		{
			_stateManager = stateManager;
			var windowDescriptionDescr = _stateManager.Views.ContentsView[tutorialWindowDescr];
			var windowPrefab = AssetManager.LoadAsset(windowDescriptionDescr.Prefab, windowDescriptionDescr.Path, windowDescriptionDescr.Extension, windowDescriptionDescr.Source, typeof (GameObject), obj => { }, false) as GameObject;
			var window = (GameObject) GameObject.Instantiate(windowPrefab);
			// The prefab's local position is saved before reparenting and restored afterwards, so
			// the window keeps its prefab offset under TutorialWindowPlacer; the scale is reset to
			// one.
			var localPos = window.transform.localPosition;
			window.transform.parent = TutorialWindowPlacer.transform;
			window.transform.localScale = Vector3.one;
			window.transform.localPosition = localPos;

			windowDescriptionDescr = _stateManager.Views.ContentsView["tutorial_description_window"];
			windowPrefab = AssetManager.LoadAsset(windowDescriptionDescr.Prefab, windowDescriptionDescr.Path, windowDescriptionDescr.Extension, windowDescriptionDescr.Source, typeof (GameObject), obj => { }, false) as GameObject;
			var windowDescription = NGUITools.AddChild(DescriptionWindowPlacer, windowPrefab);

			var desriptionWindow = windowDescription.GetComponent<UiTutorialDescriptionWindow>();
			desriptionWindow.Init(_stateManager, false);
			// Assigned with = rather than +=, so this replaces any handler already set on the
			// Continue button.
			UIEventListener.Get(desriptionWindow.ContinueButton.gameObject).onClickCustom = ContinueButtonClicked;
			desriptionWindow.DescriptionLabel.text = Localization.Get(descriptionText);
			GetComponent<Animation>().Play("TutorialHelperScreen_Appear");
		}

		private void ContinueButtonClicked(GameObject go)
		{
			// Repeated clicks are ignored, so OnCloseAction runs and the hide animation starts at
			// most once per helper.
			if (_isContinueClicked)
				return;

			_isContinueClicked = true;

			if (OnCloseAction != null)
				OnCloseAction();

			GetComponent<Animation>().Play("TutorialHelperScreen_Hide");
		}

		public void DestroyWindow()
		{
			Destroy(gameObject);
		}
	}
}
