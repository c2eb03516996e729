/*
 * A tavern slot that shows one booster icon, or a locked placeholder, with a tooltip and a name
 * hint that fades in and out. Init or InitLocked sets up the slot once. Each one sizes the widget,
 * loads the tooltip, spawns the icon child and a button controller, and subscribes to hover and
 * press on Widget. Hover events fade the name hint in or out through one shared TweenAlpha.
 * Pressing hides the hint, and hover is ignored until release. OnDestroy removes the tooltip
 * object that Init loaded.
 */
namespace Assets.game.views.Dialogs.uiTavern
{
    using Assets.game.views.Buttons;
    using Assets.game.views.Boosters;

    using stateManager;
    using UnityEngine;

    using game.views.Widgets;
    using game.modelsView.match3.boosters_match3;

    internal class UIBoosterView : MonoBehaviour
    {
        public GameObject Widget;

        public GameObject NameHintGo;
        public UILabel NameHintLabel;

        public GameObject HintPlace;

        public UILabel LabelNew;
        public UISprite Upgrade;

        public GameObject BoosterViewObjectPlace;

        private BoosterViewObject _boosterViewObject;

        private StateManager _stateManager;

        private TweenAlpha _tweenNameHint;

        private bool _isShowNameHint;

        private bool _isPressed;

        private UiAnimatedTooltip _tooltip;

        private Timer _timer;

        /// <summary>
        /// Looks up the booster's view data by boosterId. isSmall picks every size: a 75 or 150
        /// widget, a tooltip offset of 30 or 70, a name hint height of 70 or 110, and the small or
        /// normal icon prefab. Calling it again on the same slot would spawn a second icon and
        /// subscribe the handlers twice.
        /// </summary>
        public void Init(StateManager stateManager, string boosterId, bool isSmall = false, TooltipOrientation tipOrientation = TooltipOrientation.Bottom)
        {
            _stateManager = stateManager;
            var booster = _stateManager.Views.Match3View.BoosterMatch3View[boosterId];

            _tooltip = _stateManager.Display.LoadTooltip(HintPlace.transform, Widget.GetComponent<BoxCollider>(), tipOrientation);
            _tooltip.SetOffset(new Vector3(0, isSmall ? 30 : 70));
            NameHintGo.transform.localPosition = new Vector3(0, isSmall ? 70 : 110);
            var widget = Widget.GetComponent<UIWidget>();
            widget.height = isSmall ? 75 : 150;
            widget.width = isSmall ? 75 : 150;

            // Reuses an existing TweenAlpha or adds one. It is then disabled and the hint alpha is
            // set to 0, so the hint starts hidden and matches _isShowNameHint being false.
            _tweenNameHint = NameHintGo.GetComponent<TweenAlpha>() ?? NameHintGo.AddComponent<TweenAlpha>();

            _tweenNameHint.enabled = false;

            NameHintGo.GetComponent<UIWidget>().alpha = 0;
            _isShowNameHint = false;

            _tooltip.SetTitleKey(booster.Title);
            _tooltip.Text = booster.GetFormattedDescription();
            NameHintLabel.text = Localization.Get(booster.Title);

            _boosterViewObject = stateManager.Display.AddChild(BoosterViewObjectPlace, isSmall ? "BoosterViewObjectSmall" : "BoosterViewObject").GetComponent<BoosterViewObject>();
            var btn = Widget.GetComponent<UiButtonController>() ?? Widget.gameObject.AddComponent<UiButtonController>();

            btn.RootObject = BoosterViewObjectPlace.transform;
            btn.Init(_stateManager);
            _boosterViewObject.SetBooster(_stateManager, booster);
            _boosterViewObject.OverlayIcon.enabled = false;

            var listener = UIEventListener.Get(Widget);
            listener.onHover += OnObjectHover;
            listener.onPress += OnObjectPress;
        }

        /// <summary>
        /// Mirrors Init without any booster lookup. The tooltip gets a fixed title key and the
        /// caller's text as its body, the icon is set through SetLockedBooster, and NameHintLabel
        /// is left unchanged.
        /// </summary>
        public void InitLocked(StateManager stateManager, string text, bool isSmall = false, TooltipOrientation tipOrientation = TooltipOrientation.Bottom)
        {
            _stateManager = stateManager;

            _tooltip = _stateManager.Display.LoadTooltip(HintPlace.transform, Widget.GetComponent<BoxCollider>(), tipOrientation);
            _tooltip.SetOffset(new Vector3(0, isSmall ? 30 : 70));
            NameHintGo.transform.localPosition = new Vector3(0, isSmall ? 70 : 110);
            var widget = Widget.GetComponent<UIWidget>();
            widget.height = isSmall ? 75 : 150;
            widget.width = isSmall ? 75 : 150;                 

            _tweenNameHint = NameHintGo.GetComponent<TweenAlpha>() ?? NameHintGo.AddComponent<TweenAlpha>();

            _tweenNameHint.enabled = false;

            NameHintGo.GetComponent<UIWidget>().alpha = 0;
            _isShowNameHint = false;

            _tooltip.SetTitleKey("ui-unlock_on");
            _tooltip.Text = text;
                       
            _boosterViewObject = stateManager.Display.AddChild(BoosterViewObjectPlace, isSmall ? "BoosterViewObjectSmall" : "BoosterViewObject").GetComponent<BoosterViewObject>();
            var btn = Widget.GetComponent<UiButtonController>() ?? Widget.gameObject.AddComponent<UiButtonController>();

            btn.RootObject = BoosterViewObjectPlace.transform;
            btn.Init(_stateManager);
            _boosterViewObject.SetLockedBooster(_stateManager);
            _boosterViewObject.OverlayIcon.enabled = false;

            var listener = UIEventListener.Get(Widget);
            listener.onHover += OnObjectHover;
            listener.onPress += OnObjectPress;
        }

        /// <summary>
        /// Hides the hint on both press and release. The stored flag makes OnObjectHover ignore
        /// hover changes until the press ends.
        /// </summary>
        private void OnObjectPress(GameObject go, bool state)
        {
            _isPressed = state;
            HideNameHint();
        }

        private void OnObjectHover(GameObject go, bool state)
        {
            if (_isPressed)
            {
                return;
            }

            if (state)
            {
                ShowNameHint();
            }
            else
            {
                HideNameHint();
            }
        }

        /// <summary>
        /// The flag check stops repeated hover events from restarting a fade that is already
        /// showing.
        /// </summary>
        private void ShowNameHint()
        {
            if (_isShowNameHint)
            {
                return;
            }

            _isShowNameHint = true;
            _tweenNameHint.from = 0;
            _tweenNameHint.to = 1;
            PlayTween(_tweenNameHint);
        }

        private void HideNameHint()
        {
            if (!_isShowNameHint)
            {
                return;
            }

            _isShowNameHint = false;
            _tweenNameHint.from = 1;
            _tweenNameHint.to = 0;
            PlayTween(_tweenNameHint);
        }

        /// <summary>
        /// ResetToBeginning jumps to the current from value before PlayForward. This lets one tween
        /// run both directions by swapping from and to, each over 0.2 seconds.
        /// </summary>
        private void PlayTween(UITweener tween)
        {
            tween.duration = 0.2f;
            tween.ResetToBeginning();
            tween.PlayForward();
        }

        /// <summary>
        /// true shows LabelNew and hides Upgrade, and false does the reverse. SetUpgrade(x) has the
        /// same effect as SetMarck(!x).
        /// </summary>
        public void SetMarck(bool marck)
        {
            Upgrade.enabled = !marck;
            LabelNew.enabled = marck;
        }

        public void SetUpgrade(bool marck)
        {
            Upgrade.enabled = marck;
            LabelNew.enabled = !marck;
        }

        private void OnDestroy()
        {
            if (_timer != null)
                _timer.Dispose();

            if (_tooltip != null)
            {
                Destroy(_tooltip.gameObject);
            }
        }
    }
}
