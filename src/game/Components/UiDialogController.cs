/*
 * Base behaviour for UI dialogs: Init reads optional parameters, attaches a pooled background
 * unless disabled, and starts a coroutine that lets subclasses fill content through LoadContent.
 * The show animation plays only once both Inited (set at the end of loading) and IsShow (set by
 * Show) are true, so Show may be called before or after loading finishes. Hide only clears IsShow
 * and plays the hide animation. DestroyWindow hides the panel, waits two frames, fires the
 * destruction callbacks and destroys the view, after which OnDestroyed returns the background to
 * the pool.
 */
using System;
using System.Collections;
using Assets.game.modelsView.content;
using Assets.game.stateManager;
using Assets.game.stateManager.display.DialogModel;
using Assets.game.views;
using Assets.game.views.Buttons;
using Assets.game.views.rewards;
using assets.framework.core.factories;
using assets.framework.models.rewards;
using UnityEngine;


namespace Assets.game.Components
{
    public class UiDialogController : UiView
    {
        [HideInInspector]
        public Action OnDestroyedDialog;
        [HideInInspector]
        public Action<UiDialogController> OnDestroyedDialogLate;
        [HideInInspector]
        public Action<bool> OnConfirmed;
        [HideInInspector]
        public Action OnShow;
        protected Animation _animation;
        public UIPanel Panel;
        public UIWidget Widget;
        public GameObject ContentPlace;

        /// <summary>
        /// Stays 0 unless the "priority_level" parameter is passed.
        /// </summary>
        public int PriorityLevel { get; protected set; }

        public bool ClearWaitDialogs { get; set; }

        public bool IsShow { get; private set; }

        public UILabel HeadLabel { get; protected set; }

        public IDialogModel DialogModel { get; protected set; }

        [HideInInspector] public UiDialogBackground DialogBackground;
        [HideInInspector] public UiButtonController ButtonController;
        [HideInInspector] public bool Inited;
        [HideInInspector] public UiDialogController Parent;

        protected string ShowAnimation = "showUiDialog";
        protected string HideAnimation = "hideUiDialog";
        private GameObject _dialogBackgroundGo;
        [HideInInspector]
        public bool LoadWindow = true;

        protected override void Init()
        {
            base.Init();
            if (Param.ContainsKey("priority_level"))
            {
                PriorityLevel = (int)Param["priority_level"];
            }
            if (Param.ContainsKey("dialogModel"))
            {
                DialogModel = (IDialogModel)Param["dialogModel"];
            }
            // The background is built unless "disableBackground" is present and true; without it
            // DialogBackground and HeadLabel stay null.
            if (!Param.ContainsKey("disableBackground") || !(bool)Param["disableBackground"])
            {
                TempPrepareWindow();
            }
            StartCoroutine(Load());
        }

        IEnumerator Load()
        {
            // Subclass content loads one frame after Init, and the dialog is marked ready only a
            // frame after OnObjectsInitialized has run.
            yield return new WaitForEndOfFrame();
            yield return StartCoroutine(LoadContent());
            if (OnObjectsInitialized != null)
            {
                OnObjectsInitialized();
            }
            yield return new WaitForEndOfFrame();
            Inited = true;
            // Plays the show animation here only if Show was already called during loading;
            // otherwise Show triggers it later.
            ShowImmediatly();
        }

        void TempPrepareWindow()
        {
			// Taken from the main pool under this dialog's Widget; OnDestroyed hands it back to
			// the pool.
			_dialogBackgroundGo = StateManager.Display.MainPool.AddChildUI(Widget.gameObject, "UIDialogBackground");
			DialogBackground = _dialogBackgroundGo.GetComponent<UiDialogBackground>();
			DialogBackground.Init(StateManager);
			DialogBackground.SetSize(Widget);
            // CloseButton exists only after DialogBackground.Init, so this wiring must follow it;
            // a click runs the overridable OnCloseClicked, which hides by default.
            UIEventListener.Get(DialogBackground.CloseButton).onClickCustom = OnCloseClicked;
            HeadLabel = DialogBackground.TitleLabel;
        }

        protected virtual IEnumerator LoadContent()
        {
            yield break;
        }

        public void ShowImmediatly()
        {
            if (Inited && IsShow)
            {
                StartCoroutine(PlayShow());
            }
        }

		public virtual void OnCloseClicked(GameObject go)
		{
            Hide();
		}

		public void Show()
        {
            IsShow = true;
            ShowImmediatly();
        }

		public void Hide()
        {
			if (gameObject == null)
			{
				return;
			}
            IsShow = false;
            OnHide();

            // Hiding does not destroy the dialog; without an Animation component or a hide
            // animation name, only IsShow and OnHide take effect.
            if (_animation != null && !string.IsNullOrEmpty(HideAnimation))
            {
                _animation.Play(HideAnimation);
            }
        }

        public IEnumerator PlayShow()
        {
            yield return new WaitForEndOfFrame();
            // Resets the position before animating, so the dialog appears at its parent's origin.
            transform.localPosition = Vector3.zero;
            if (StateManager != null)
            {
                StateManager.SoundManager.PlayFxSound("dialog_window", ChannelType.Center);
            }
            if (_animation != null && !string.IsNullOrEmpty(ShowAnimation))
            {
                _animation.Play(ShowAnimation);
            }
            yield return new WaitForEndOfFrame();
            // OnShown, and through it the OnShow callback, runs one frame after the animation
            // starts, not when it ends.
            OnShown();
        }

        protected void FillConnectToFbButton(UiButtonIconTextController button)
        {
            // When the connect action's requirement passes, the button shows the amount and icon
            // from the first nested view of each reward flagged FbConnectionReward; if several are
            // flagged, the last one wins. Otherwise the icon and text are hidden.
            if (StateManager.Player.Actions["connect_to_fb"].Requirement.Check())
            {
                var connectFbAction = StateManager.Player.Actions["connect_to_fb"];
                var rewards = connectFbAction.Reward as CompositeReward;

                foreach (Reward reward in rewards.Rewards)
                {
                    var rewardview = (RewardView)FactoryManager.Instance.Build<StateManager, Reward>(typeof(RewardView), reward.Type, StateManager, reward);
                    if (rewardview.FbConnectionReward)
                    {
						var realRewardView = rewardview.RewardsView[0];
						var iconMedium = StateManager.Views.ContentsView[realRewardView.IconMedium];
                        var atlastIcon = StateManager.Display.LoadAtlas(iconMedium);
						button.TextLabel.text = "+" + realRewardView.Amount;
						button.IconSprite.atlas = atlastIcon;
						button.IconSprite.spriteName = iconMedium.Sprite;
                    }
                }
            }
            else
            {
                button.IconSprite.enabled = false;
                button.TextLabel.enabled = false;
            }
        }

        void Awake()
        {
            // Cached once; a dialog without an Animation component shows and hides without
            // animating.
            _animation = GetComponent<Animation>();
            OnAwake();
        }

        void Start()
        {
            OnStart();
        }

        protected virtual void OnAwake()
        {
        }

        protected virtual void OnStart()
        {
        }

		public void DestroyWindow()
		{
			StartCoroutine(DelayedDestroy());
		}

		public IEnumerator DelayedDestroy()
        {
            // The panel is hidden at once, so the dialog disappears before the two-frame wait that
            // precedes the callbacks and the actual destruction.
            if (Panel != null)
            {
                Panel.gameObject.SetActive(false);
            }
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
			if (OnDestroyedDialog != null)
			{
				OnDestroyedDialog();
			}
			if (OnDestroyedDialogLate != null)
			{
				OnDestroyedDialogLate(this);
			}
            DoDestroy(true);
        }

        protected override void OnDestroyed()
        {
            base.OnDestroyed();
            // Runs after the base teardown. The background's close button is destroyed, then the
            // background is deactivated and returned to the main pool if the display still exists.
            if (DialogBackground != null)
            {
                DialogBackground.Despose();
            }
			if (_dialogBackgroundGo != null)
			{
				_dialogBackgroundGo.SetActive(false);
				if (StateManager != null && StateManager.Display != null)
				{
					StateManager.Display.MainPool.MoveToPool(_dialogBackgroundGo);
				}
			}
        }

        protected virtual void OnHide()
        {
        }

        protected virtual void OnShown()
        {
            if (OnShow != null)
            {
                OnShow();
            }
        }
    }
}
