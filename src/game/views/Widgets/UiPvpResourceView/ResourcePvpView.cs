/*
 * Base class for PvP resource item widgets. Init stores the battle context, rounds the resource
 * amount down to a multiple of the battle's divisor, and activates one of three orientation
 * layouts. Label text and icon are written to all three layouts, so switching orientation shows
 * the same content. OnChangeOrientation reparents the item and swaps which layout is active.
 */
using Assets.framework.models.pvp_maps;
using Assets.game.modelsView.content;
using Assets.game.modelsView.resources;
using Assets.game.stateManager;
using Assets.game.views.Field;
using Assets.game.views.Orientation;
using UnityEngine;

namespace Assets.game.views.Widgets.UiPvpResourceView
{
    public abstract class ResourcePvpView : MonoBehaviour
    {
        /// <summary>
        /// Subclasses divide the start amount by this to get the units drained per second, so a
        /// full drain takes about 1.5 seconds.
        /// </summary>
        public const float SpeedChangeResources = 1.5f;

        public UiPvpLootViewItemOrientationController Portrait;
        public UiPvpLootViewItemOrientationController Landscape;
        public UiPvpLootViewItemOrientationController LandscapeIpad;
        protected UiPvpLootViewItemOrientationController Current;
        public System.Action<string, int> OnResourceChanged;
        protected StateManager _stateManager;
        protected FieldView _fieldView;
        /// <summary>
        /// _startAmount is the rounded amount, _currentAmount is the value shown, and _points is
        /// the amount still waiting to be drained.
        /// </summary>
        protected float _startAmount;
        protected float _currentAmount;
        protected int _resourceAmount;
        protected string _resourceId;
        protected PvpBattle _battle;
        protected float _points;
        protected float _time;

        public virtual void Init(StateManager stateManager, PvpBattle battle, int resourceAmount, string resourceId, ResourceView resourceView, FieldView fieldView, string additionalTextAmount = "")
        {
            _stateManager = stateManager;
            _fieldView = fieldView;
            _resourceAmount = resourceAmount;
            _resourceId = resourceId;
            _battle = battle;
            // Rounds down to a multiple of DivisorAmount; for example, 1234 with a divisor of 10
            // gives 1230.
            _startAmount = _resourceAmount - (_resourceAmount % battle.DivisorAmount);
            // All three roots are switched off before the chosen one is switched on, so only one
            // stays visible.
            Portrait.Root.SetActive(false);
            Landscape.Root.SetActive(false);
            LandscapeIpad.Root.SetActive(false);
            Current = GetOrientation();
            Current.Root.SetActive(true);
            SetSprite(resourceView.IconMedium);
        }

        public void SetAmountString(string amountString)
        {
            Portrait.AmountLabel.text = amountString;
            Landscape.AmountLabel.text = amountString;
            LandscapeIpad.AmountLabel.text = amountString;
        }

        public void SetSprite(string contentName)
        {
            // The content view named by the icon supplies both the atlas to load and the sprite
            // name.
            ContentView contentView = _stateManager.Views.ContentsView[contentName];
            UIAtlas atlas = _stateManager.Display.LoadAtlas(contentView);
            string icon = contentView.Sprite;
            Portrait.Icon.atlas = atlas;
            Portrait.Icon.spriteName = icon;
            Landscape.Icon.atlas = atlas;
            Landscape.Icon.spriteName = icon;
            LandscapeIpad.Icon.atlas = atlas;
            LandscapeIpad.Icon.spriteName = icon;
        }

        private UiPvpLootViewItemOrientationController GetOrientation()
        {
            return ScreenInfo.IsHorizontal ? (ScreenInfo.IsMobile ? Landscape : LandscapeIpad) : Portrait;
        }

        public virtual void OnChangeOrientation(GameObject parent)
        {
            transform.SetParent(parent.transform, false);
            if (Current != null)
            {
                Current.Root.SetActive(false);
            }

            Current = GetOrientation();
            Current.Root.SetActive(true);
        }
    }
}
