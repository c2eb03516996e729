/*
 * Base screen for a match-3 battle. GetResources reads the required "battleView" parameter and
 * looks up its background. Init takes the game camera, reads the optional "isVignette" and
 * "oldField" parameters, creates the field under the first UI root and waits for its elements to
 * finish. Subclasses bind a Match3Map with SetMapModel, which routes seven map events to virtual
 * handlers that do nothing by default, and then call InitBattle to build the field from that map.
 * OnDestroyed removes those subscriptions, destroys the field and disposes the map.
 */
using System.Collections.Generic;
using Assets.game.match3.model;
using Assets.game.modelsView.backgrounds;
using Assets.game.modelsView.pve_maps.zones.battles;
using Assets.game.stateManager;
using Assets.game.views.Boosters;
using Assets.game.views.Field;
using Facebook.Unity;
using UnityEngine;
using assets.framework.core.events;

namespace Assets.game.views 
{    
    public class UiBattleScreenView : UiScreenView 
    {
        /// <summary>
        /// Prefab created by Init as a child of the first UIRoot, not of this screen; its FieldView
        /// becomes Field.
        /// </summary>
        public GameObject FieldPrefab;

        /// <summary>
        /// Set in GetResources from the "battleView" parameter; its Background key selects
        /// BackgroundView.
        /// </summary>
        public BattleView ViewModel { get; protected set; }

        /// <summary>
        /// Passed to the field on every orientation change and after all field elements are ready.
        /// </summary>
        public BackgroundView BackgroundView { get; set; }

        public Match3Map MapModel { get; protected set; }

        protected GameObject GameCamera;

        protected Transform GameCameraTransform;

        public UiBoostersView BoostersView { get; protected set; }

        /// <summary>
        /// Field of a previous screen, passed in as "oldField". It is kept alive until
        /// OnFieldViewAnimationFinished destroys it, and on PvP screens its presence enables the
        /// slide-in placement in InitBattle.
        /// </summary>
        protected FieldView OldField;

        public FieldView Field { get; protected set; }

        /// <summary>
        /// Set from the "isVignette" parameter; with IsSlide it decides whether OnAllElementInited
        /// shows the vignette fade.
        /// </summary>
        protected bool IsVignette;
        /// <summary>
        /// Set by InitBattle; when true, no vignette is shown even if IsVignette is set.
        /// </summary>
        protected bool IsSlide;

        /// <summary>
        /// Время анимации слайда экрана
        /// </summary>
        protected float SlideAnimationTime = 1.0f;

        protected override List<string> GetResources()
        {
            List<string> resources = base.GetResources();

            // Unlike the keys read in Init, "battleView" is cast without a presence check, so the
            // caller must supply it as a BattleView.
            ViewModel = (BattleView)Param["battleView"];

            BackgroundView = StateManager.Views.BackgroundsView[ViewModel.Background];

            return resources;
        }

        protected override void Init()
        {
            base.Init();

            GameCamera = StateManager.Display.GameCamera.gameObject;
            GameCameraTransform = StateManager.Display.GameCamera.transform;

            // A missing key counts as false.
            IsVignette = Param.ContainsKey("isVignette") && (bool)Param["isVignette"];

            // A missing key leaves OldField null, so there is no slide placement and no old field
            // to destroy later.
            OldField = !Param.ContainsKey("oldField") ? null : (FieldView)Param["oldField"];

            GameObject fieldView = NGUITools.AddChild(UIRoot.list[0].gameObject, FieldPrefab);
            
            Field = fieldView.GetComponent<FieldView>();
            // InitBattle uses the Field created here, so Init has to run before it.
            Field.OnAllElementsInited += OnAllElementInited;
        }

        protected override void OnChangeOrientation()
        {
            base.OnChangeOrientation();

            // Field is null before Init and after OnDestroyed; the layout call is skipped then.
            if (Field != null)
            {
                Field.OnChangeOrientation(StateManager, BackgroundView);
            }
        }

        public override UITexture GetTextureBackground()
        {
            if (Field != null)
            {
                return Field.TextureForBackground;
            }

            return null;
        }

        /// <summary>
        /// Detaches handlers from the previous map before replacing it, so it no longer drives this
        /// screen; that map is not disposed here. Passing the same map again gives one set of
        /// subscriptions, not two, and passing null leaves nothing attached.
        /// </summary>
        protected void SetMapModel(Match3Map map)
        {
            if (MapModel != null)
            {
                DetachMapModelEvents();
            }

            MapModel = map;

            AttachMapModelEvents();
        }
        
        /// <summary>
        /// Field.Init gets whatever MapModel is current, so SetMapModel must be called first.
        /// replay is forwarded and may be null.
        /// </summary>
        protected void InitBattle(bool start = true, int seedReplay = 0, List<object> replay = null, bool slide = false)
        {
            IsSlide = slide;

            if (this is UiPvPScreenView && OldField != null)
            {
                if (slide)
                {
                    // Puts the new field one 2048-unit step to the right of the camera before it
                    // slides in; with the camera at x = 0 the field starts at (2048, 0, 0).
                    Field.transform.localPosition = new Vector3(GameCameraTransform.localPosition.x + 2048.0f, 0.0f, 0.0f);
                }
            }

            Field.Init(StateManager, MapModel, replay);
        }

        public virtual void Retry(int damageModifer = 1)
        {
            
        }

        /// <summary>
        /// All seven subscriptions carry the same tag string. DetachMapModelEvents must name the
        /// same events and delegates, or handlers stay attached to an old map.
        /// </summary>
        private void AttachMapModelEvents()
        {
            if (MapModel != null)
            {
                MapModel.Event.Attach(MapModel.Match3MapEvent.battleGameover, OnBattleGameover, "*UiBattleScreenView -> AttachEvents");
                MapModel.Event.Attach(MapModel.Match3MapEvent.battleWon, OnBattleWon, "*UiBattleScreenView -> AttachEvents");
                MapModel.Event.Attach(MapModel.Match3MapEvent.battleFailed, OnBattleFailed, "*UiBattleScreenView -> AttachEvents");

                MapModel.Event.Attach(MapModel.Match3MapEvent.exchangeStep, OnExchangeStep, "*UiBattleScreenView -> AttachEvents");
                MapModel.Event.Attach(MapModel.Match3MapEvent.gameover, OnGameOver, "*UiBattleScreenView -> AttachEvents");

                MapModel.Event.Attach(MapModel.Match3MapEvent.endTurn, OnEndTurn, "*UiBattleScreenView -> AttachEvents");
                MapModel.Event.Attach(MapModel.Match3MapEvent.startTurn, OnStartTurn, "*UiBattleScreenView -> AttachEvents");
            }
        }

        private void DetachMapModelEvents()
        {
            if (MapModel != null)
            {
                MapModel.Event.Detach(MapModel.Match3MapEvent.battleGameover, OnBattleGameover);
                MapModel.Event.Detach(MapModel.Match3MapEvent.battleWon, OnBattleWon);
                MapModel.Event.Detach(MapModel.Match3MapEvent.battleFailed, OnBattleFailed);

                MapModel.Event.Detach(MapModel.Match3MapEvent.exchangeStep, OnExchangeStep);
                MapModel.Event.Detach(MapModel.Match3MapEvent.gameover, OnGameOver);

                MapModel.Event.Detach(MapModel.Match3MapEvent.endTurn, OnEndTurn);
                MapModel.Event.Detach(MapModel.Match3MapEvent.startTurn, OnStartTurn);
            }
        }

        /// <summary>
        /// Default handlers do nothing; subclasses override the outcome and turn callbacks they
        /// need.
        /// </summary>
        protected virtual void OnStartBattle(CoreParams cp, IModelParams param) {}
        protected virtual void OnBattleGameover(CoreParams cp, IModelParams modelParams) {}
        protected virtual void OnBattleWon(CoreParams cp, IModelParams modelParams) { }
        protected virtual void OnExchangeStep(CoreParams cp, IModelParams modelParams) {}
        protected virtual void OnGameOver(CoreParams cp, IModelParams modelParams) {}
        protected virtual void OnBattleFailed(CoreParams cp, IModelParams modelParams) {}
        protected virtual void OnEndTurn(CoreParams cp, IModelParams modelParams) { }
        protected virtual void OnStartTurn(CoreParams cp, IModelParams modelParams) { }
        protected virtual void OnBattleCompleted(CoreParams cp, IModelParams modelParams) { }

        /// <summary>
        /// The previous field is destroyed only here, after the new field's animation, so the two
        /// overlap during the transition. When the tutorial is active, its "pvp_screen_ready"
        /// condition is skipped.
        /// </summary>
        protected virtual void OnFieldViewAnimationFinished()
        {
            if (StateManager.TutorialDirector.IsEnabled)
            {
                StateManager.TutorialDirector.SkipCondition("pvp_screen_ready");
            }

            if (OldField != null)
            {
                OldField.DoDestroy();
            }
        }

        protected virtual void OnVignetteHidden()
        {
        }

        /// <summary>
        /// Runs when the field reports that all elements are initialized. The vignette fade is
        /// shown only for vignette screens that are not sliding. Layout is applied again now that
        /// elements exist, and then screen listeners are told the objects are ready.
        /// </summary>
        protected virtual void OnAllElementInited()
        {
            if (IsVignette && !IsSlide)
            {
                StateManager.Display.Vignette.ShowWithFadeVignette(OnVignetteHidden);
            }

            Field.OnChangeOrientation(StateManager, BackgroundView);

            if (OnObjectsInitialized != null)
            {
                OnObjectsInitialized();
            }
        }

        protected override void OnDestroyed()
        {
            base.OnDestroyed();

            // Events are detached before the map is disposed, so no handler reaches this screen
            // during teardown.
            DetachMapModelEvents();

            if (Field != null)
            {
                Field.DoDestroy();
            }
            // Clearing Field and MapModel makes later OnChangeOrientation and GetTextureBackground
            // calls do nothing.
            Field = null;
            
            if (MapModel != null)
            {
                MapModel.Dispose();       
            }
            MapModel = null;
        }
    }
}
