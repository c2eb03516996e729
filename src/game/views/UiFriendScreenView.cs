/*
 * Shows a friend's builder map with that friend's info panel and a home button. Init reads the
 * required "builderMap", "userId" and "score" parameters and sets up the orientation controller.
 * It creates the builder view in friend mode, starts the builder music, and places the info panel
 * and home button on that orientation's placers. OnChangeOrientation fetches the controller again
 * and moves each child to its new placer. OnDestroyed resets the builder's cameras and destroys
 * it.
 */
using System.Collections.Generic;
using Assets.framework.models.map;
using Assets.game.Components;
using Assets.game.stateManager;
using Assets.game.views.Builder;
using Assets.game.views.Buttons;
using Assets.game.views.Orientation;
using UnityEngine;

namespace Assets.game.views 
{
    public class UiFriendScreenView : UiScreenView 
    {
        public GameObject UiBuilderPrefab;
        public GameObject UiFriendInfoPrefab;

        private UiBuilderView _uiBuilderView;
        private GameObject _homeButton;
        private UiFriendInfoView _friendView;

        public FriendScreenOrientationController CurrentOrientation { get; private set; }

        protected override void Init()
        {
            // All three parameters are cast directly, so they must be present with these types;
            // score must be a boxed int.
            var map = (BuilderMap)Param["builderMap"];
            var userId = (string)Param["userId"];
            var score = (int)Param["score"];

            InitOrientation();
            // InitOrientation runs before this call and before any child reads a placer.
            CurrentOrientation = GetOrientation<FriendScreenOrientationController>();

            _uiBuilderView = NGUITools.AddChild(StateManager.Display.Root, UiBuilderPrefab).GetComponent<UiBuilderView>();
            // OnObjectsInitialized is not raised at the end of Init but later, when the builder
            // view reports it has finished.
            _uiBuilderView.OnFinishInited += () =>
            {
                if (OnObjectsInitialized != null)
                {
                    OnObjectsInitialized(); 
                }
            };

            var viewParams = new Dictionary<string, object>
            {
                {"BuilderMap", map},
                {"BuilderMapView", StateManager.Views.BuilderMapsView[map.Id]},
                {"IsFriend", true},
                {"ResourceViews", new Dictionary<string, GameObject>()}
            };

            _uiBuilderView.Init(StateManager, viewParams);
            // Init passes false here; later orientation changes pass true.
            _uiBuilderView.OnChangeOrientation(false);

            StateManager.SoundManager.CrossFadePlaySound("builder", LoopType.CrossFade, 1.0f);

            var friendInfoView = NGUITools.AddChild(CurrentOrientation.InfoPlacer, UiFriendInfoPrefab);
            _friendView = friendInfoView.GetComponent<UiFriendInfoView>();
            _friendView.Init(StateManager, userId, score);

            _homeButton = StateManager.Display.AddChild(CurrentOrientation.HomeButtonPlacer,
                "home_button");
            _homeButton.GetComponent<UiButtonController>().Init(StateManager, null);
            UIEventListener.Get(_homeButton).onClickCustom += OnGoHome;
        }

        protected override void OnChangeOrientation()
        {
            base.OnChangeOrientation();

            // Placers depend on the orientation, so the controller is fetched again before the
            // children are moved.
            CurrentOrientation = GetOrientation<FriendScreenOrientationController>();

            _uiBuilderView.OnChangeOrientation(true);
            _friendView.ChangeOrientation(CurrentOrientation.InfoPlacer);
            _homeButton.GetComponent<UiButtonController>().OnChangeOrientation(CurrentOrientation.HomeButtonPlacer);
        }

        private void OnGoHome(GameObject go)
        {
            StateManager.Display.ShowScreen("UIMainScreenView");
        }

        protected override void OnDestroyed()
        {
            base.OnDestroyed();

            if (_uiBuilderView != null)
            {
                // ResetCameras is called before DoDestroy, while the builder view still exists.
                _uiBuilderView.ResetCameras(StateManager);
                _uiBuilderView.DoDestroy();
                _uiBuilderView = null;
            }
        }
    }
}
