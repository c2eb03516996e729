/*
 * Base view for a resource counter in the UI. Init stores the state manager, builds the buy button
 * under BuyButtonPlacer and loads a tooltip, and derived views then fill in their own icon and
 * amount. Clicks on the buy button go to the virtual OnBuyClicked, which each derived view
 * overrides to open its own dialog. The tooltip is destroyed together with this view.
 */
using System;
using Assets.AssetLib;
using Assets.game.Components.ResourcesLoad.ResourceProgress;
using Assets.game.modelsView.content;
using Assets.game.stateManager;
using Assets.game.stateManager.display;
using Assets.game.views.Buttons;
using Assets.game.views.Widgets;
using assets.framework.core.events;
using assets.framework.models.resources.staticResources;
using assets.framework.service;
using UnityEngine;

namespace Assets.game.Components.ResourcesLoad
{
	public abstract class UiResourceView : MonoBehaviour
	{
		# region component

		public UIWidget ProgressPlacer;
		public Animator Animator;
		public UISprite IconSprite;
		public UILabel AmountLabel;
		public GameObject BuyButtonPlacer;
		public GameObject TooltipPlacer;
		public BoxCollider TooltipCollider;
		public TooltipOrientation TooltipOrientation = TooltipOrientation.Right;
		public GameObject BuyButton { get; private set; }


		#endregion

		#region link

		protected IProgress Progress;
		protected StateManager _stateManager;
		protected UiAnimatedTooltip Tooltip;

		#endregion

		#region public

		/// <summary>
		/// Derived Init overloads call this first, because they use Tooltip and BuyButton right
		/// after it.
		/// </summary>
		public virtual void Init(StateManager stateManager)
		{
		    _stateManager = stateManager;
		    InitButtons();
		    Tooltip = _stateManager.Display.LoadTooltip(TooltipPlacer.transform, TooltipCollider, TooltipOrientation);
		}

		private void InitButtons(){
	        BuyButton = _stateManager.Display.AddChild(BuyButtonPlacer, "buy_button", true);
			BuyButton.GetComponent<UiButtonController>().Init(_stateManager, BuyButtonPlacer.GetComponent<ButtonPlacer>());
			UIEventListener.Get(BuyButton).onClickCustom += OnBuyClicked;
			RefreshBuyButtonState();
	    }

		public void RefreshBuyButtonState()
		{
		    // The tutorial state is read only when this is called, so the button's visibility
		    // stays as it is until the next call.
		    BuyButton.SetActive(!_stateManager.TutorialDirector.IsEnabled);
		}

		// for all inheritors to add split code for each gui class;
		protected virtual void OnBuyClicked(GameObject go) { }

		public virtual void CollectResourceAnimation()
		{
		    // Views without an Animator get neither the trigger nor the sound.
		    if (Animator == null) return;
		    Animator.SetTrigger("Collect");
		    _stateManager.SoundManager.PlayFxSound("ui_resource_collect");
		}

		public virtual void OnChangeOrientation(GameObject leftResourcesPlacer)
		{
		    // Passing false keeps the local position and scale, so the view takes its place in the
		    // new parent's layout.
		    transform.SetParent(leftResourcesPlacer.transform, false);
		}

		private void OnDestroy()
		{
		    if(Tooltip != null)
                Destroy(Tooltip.gameObject);
		}
		#endregion
	}

}
