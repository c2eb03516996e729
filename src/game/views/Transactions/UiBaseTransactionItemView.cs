/*
 * Base MonoBehaviour for one card in a shop list. Init stores the state manager, transaction view
 * and resource view, links the card's drag component to the list camera, then calls LoadData so a
 * subclass can build its content from those fields, and only then hooks the collider's click to
 * OnBuyResource. Animate copies the Amount widget onto the overlay layer and plays a resource
 * fly-out for ResourceId, which subclasses may replace. OnDestroy disposes the click timer and
 * then calls the OnDestoyed hook for subclass cleanup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using assets.framework.core.factories;
using Assets.framework.models.rewards;
using Assets.framework.models.transactions;
using Assets.game.Components;
using Assets.game.Components.ResourcesLoad;
using Assets.game.modelsView.resources;
using Assets.game.stateManager;
using Assets.game.transactions;
using Assets.game.views.Buttons;
using Assets.game.views.Field.AnimationViews;
using UnityEngine;

namespace Assets.game.views.Transactions
{

    /// <summary>
    /// Вью айтема на транзакции.
    /// 
    /// При расширении обязательно надо переопределить OnBuyResource!!!
    /// </summary>
    public class UiBaseTransactionItemView : MonoBehaviour
    {
        public TransactionView View { get; private set; }
        public UIWidget Root;
        public UIDragCamera DragCamera;

        public UILabel NameLabel;
        public UILabel PriceLabel;

        public ResourseItemAnimationView Amount;

        /// <summary>
        /// Плейсхолдер цены.
        /// </summary>
        public GameObject PricePlace;

        /// <summary>
        /// Плейсхолдер ресурса.
        /// </summary>
        public GameObject ResourcePlace;

        /// <summary>
        /// Иконка цены.
        /// </summary>
        public UISprite PriceSprite;

        /// <summary>
        /// Коллайдер итема.
        /// </summary>
        public BoxCollider ItemCollider;

        public GameObject PopularObject;

        public GameObject Fade;

        /// <summary>
        /// Контроллер анимаций.
        /// </summary>
        public AnimationView AnimationContrtroller;

        [HideInInspector]
        public Action OnPriceNotCheck;

        protected StateManager StateManager;


        protected ResourceView ResourceView;
        protected UiResourceView BuyableResource;
        protected string ResourceId;
        protected GameObject _resourceGo;

        protected UiDialogController _dialogLoader;

        /// <inheritdoc />
        public virtual void Init(StateManager stateManager,  TransactionView view, ResourceView resourceView, UIDraggableCamera draggableCamera)
        {

            StateManager = stateManager;
            ResourceView = resourceView;
            // ResourceId starts as the resource view's id; subclasses may overwrite it in LoadData
            // so Animate plays a different resource.
            ResourceId = ResourceView.Id;
            View = view;
            DragCamera.draggableCamera = draggableCamera;
            Fade.SetActive(false);
            // LoadData runs after the fields above are set, so overrides can use StateManager,
            // View and ResourceView, and before the click handler is attached.
            LoadData();

            UIEventListener.Get(ItemCollider.gameObject).onClick += OnBuyResource;
            var button = ItemCollider.GetComponent<UiButtonController>();
            if (button != null)
            {
                button.Init(StateManager, null);
            }
        }

        /// <inheritdoc />
        public virtual void LoadData()
        {
        }

        /// <summary>
        /// Обработчик клика на итем.
        /// </summary>
        public virtual void OnBuyResource(GameObject go)
        {
            // Base click handling only schedules a 0.5 second timer whose callback turns
            // ItemCollider back on. The timer is kept so OnDestroy can dispose it.
            _colliderLockTimer = Timer.Create(0.5f, () => { ItemCollider.enabled = true; }, true);
        }

        /// <summary>
        /// Play particles.
        /// </summary>
        private void OnEnable()
        {
            if (this._resourceGo != null)
            {
                var particles = _resourceGo.GetComponentsInChildren<ParticleSystem>();
                foreach (var particle in particles)
                {
                    particle.Play();
                }
            }
        }

        /// <summary>
        /// Coroutine meant for StartCoroutine; it tints the card root red for half a second and
        /// then restores white.
        /// </summary>
        protected IEnumerator AnimateButton()
        {
            Root.color = Color.red;
            yield return new WaitForSeconds(0.5f);
            Root.color = Color.white;
        }

        /// <summary>
        /// Animations with pin buying fit existing animation.
        /// </summary>
        protected void Animate()
        {
            var amount = Amount; 
            // The animation runs on a copy of Amount parented to the display root, so it can fly
            // outside the clipped list without moving the card's own label.
            var animateGo = NGUITools.AddChild(StateManager.Display.Root, Amount.gameObject);
            animateGo.SetActive(true);
            NGUITools.SetChildLayer(animateGo.transform, LayerMask.NameToLayer("UIOverlay"));

            if (ScreenInfo.IsMobile)
            {
                // On mobile the list has its own drag camera, so the pin's position is projected
                // to screen space through that camera and back into world space through the dialog
                // camera. The clone then starts exactly over the pin.
                var camer = DragCamera.draggableCamera.GetComponent<Camera>();
                var pos = camer.WorldToScreenPoint(amount.PinTransform.position);
                animateGo.transform.position = StateManager.Display.UIDialogCamera.ScreenToWorldPoint(pos);
            }
            else
            {
                animateGo.transform.position = amount.PinTransform.position;
            }
                        
            var resourseItemAnimation = animateGo.GetComponent<ResourseItemAnimationView>();
            // simple_play and the current ResourceId are passed to the copy; for daily bonus cards
            // ResourceId is the one LoadData set.
            resourseItemAnimation.Init(StateManager, new Dictionary<string, object>{ { "resource_id", ResourceId }, 
                { "simple_play", true } });
            resourseItemAnimation.Play();
        }

        public virtual void DisableIcons()
        {
        }

        protected virtual void OnDestoyed()
        {
        }

        Timer _colliderLockTimer;

        /// <summary>
        /// Unity destroy callback; subclasses hook in through OnDestoyed rather than overriding
        /// this private method.
        /// </summary>
        void OnDestroy()
        {
            if (_colliderLockTimer != null)
                _colliderLockTimer.Dispose();

            OnDestoyed();
        }

    }
}
