/*
 * Base for full screens. It picks an orientation controller from ScreenInfo, re-picks it on
 * orientation change and then calls the OnChangeOrientation hook. Subclasses read the controller
 * through GetOrientation<T>. The screen subscribes to the visual progress event of each player
 * achievement to spawn an unlock popup, and unsubscribes in OnDestroyed along with the orientation
 * handler. Each frame, Update runs the hover cursor logic and opens a quit confirmation on Escape.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using assets.framework.core.events;
using Assets.game.logger;
using Assets.game.Components;
using Assets.game.stateManager;
using Assets.game.stateManager.display;
using Assets.game.views.Orientation;


using Assets.framework.models.quests;

using Assets.game.views.Buttons;
using Assets.game.views.Windows;
using Assets.framework.models.incoming;

namespace Assets.game.views
{
    public class UiScreenView : UiView
    {
        public OrientationController Horizontal;
        public OrientationController Vertical;
        public OrientationController IpadHorizontal;
        /// <summary>
        /// The active controller, chosen by SetCurrentOrientation from the three fields above.
        /// </summary>
        OrientationController _screenOrientation;

        public Dictionary<string, GameObject> ScreenObjects { get; protected set; }
        public GameObject ObjectsRoot { get; protected set; }
		public CursorMode CursorMode;

        public Transform _panelTexture;
		public UIDragCamera DragCamera;

        protected Vector2 HotSpot = Vector2.zero;
        protected GameObject HoveredGameObject;

        /// <summary>
        /// Keeps the exact quests attached so that detaching covers the same set even if the
        /// player's achievements change.
        /// </summary>
        private List<Quest> _attachedAchievements = new List<Quest>();

        public static bool CheckAuth = false;
        public static bool FirstCheckAuth = false;

        private UiDialogController _confirmExitDialog;

        private static Action<bool> bgx;
        void Update()
        {
            OnUpdate();

            // A new dialog opens only while the field holds none.
            if (Input.GetKeyDown(KeyCode.Escape) && _confirmExitDialog == null)
            {
                _confirmExitDialog = StateManager.Display.ShowDialog("UIConfirmView", new Dictionary<string, object>
                {
                    {"title", "ui-quit_game"},
                    {"text", "ui-are_you_sure_quit_game"},
                    {"yesButtonText", "ui-button_quit_game"},
                    {"noButtonText", "ui-resume"},
                    {"yesButtonColor", ButtonColor.Red},
                    {"noButtonColor", ButtonColor.Yellow},
                    {"isReversePosition", true}
                });
                _confirmExitDialog.OnConfirmed += (bool isConfirm) =>
                {
                    // The application quits only when the player confirms.
                    if (isConfirm) Application.Quit();
                };
            }
        }

        protected override void Init()
        {
            // Orientation is chosen before base.Init because subclass Init methods call
            // GetOrientation right after base.Init.
            InitOrientation();
            base.Init();
            
            EnableObserveAchievementsUnlocked();
        }

        protected void InitOrientation()
        {
            SetCurrentOrientation();
            ScreenInfo.OnOrientationChange += OnResolutionChange;
        }

        private void OnResolutionChange()
        {
            SetCurrentOrientation();
            OnChangeOrientation();
            NGUITools.MarkParentAsChanged(_screenOrientation.gameObject);
        }

        virtual protected void OnChangeOrientation()
        {

        }

        public void SetCurrentOrientation()
        {
            // Vertical screens use Vertical. Horizontal non-mobile screens use IpadHorizontal.
            // Horizontal mobile screens use Horizontal.
            _screenOrientation = !ScreenInfo.IsHorizontal ? Vertical : (!ScreenInfo.IsMobile ? IpadHorizontal : Horizontal);
        }

        public T GetOrientation<T>() where T : OrientationController
        {
            // The as cast returns null when the current controller is not of type T.
            return _screenOrientation as T;
        }

        #region Achievement Unlocked

        private void EnableObserveAchievementsUnlocked()
        {
            // Without a StateManager no achievements are observed, and the detach list stays
            // empty.
            if (StateManager == null) return;
            
            foreach (var item in StateManager.Player.Achievements)
            {
                _attachedAchievements.Add(item.Value);
                item.Value.Event.Attach(item.Value.QuestEvent.visual_progress, OnQuestVisualProgress, "*UiScreenView -> Init");
            }
        }

        void OnQuestVisualProgress(CoreParams cp, assets.framework.core.events.IModelParams modelParams)
        {
            Quest q = cp.stack.GetSelf<Quest>();
            var achievementView = StateManager.Views.AchievementsView[q.Id];
            // During the tutorial the popup appears only for achievements flagged to show there.
            if (StateManager.TutorialDirector.IsEnabled && !achievementView.ShowVisualProgressInTutorial)
            {
                return;
            }
            
            // Unity's null comparison catches a screen already destroyed when the event arrives.
            if (this != null && gameObject != null)
            {
                GameObject unlockedGo = StateManager.Display.AddChild(gameObject, "achievement_unlocked", false, false);
                if (unlockedGo != null)
                {
                    // The popup sits 150 px below half the pixel height, so a 1080 px height gives
                    // y = 540 − 150 = 390.
                    var position = ScreenInfo.GetPixelScreenSizes().y / 2;
                    unlockedGo.transform.localPosition = new Vector3(0, position - 150);
                    var unlockedV = unlockedGo.GetComponent<UiAchievementUnlockedView>();
                    if (unlockedV != null)
                    {
                        unlockedV.NameLabel.text = Localization.Get(achievementView.Name);
                    }
                }
            }
        }

        private void DisableObserveAchievementsUnlocked()
        {
            foreach (var item in _attachedAchievements)
            {
                item.Event.Detach(item.QuestEvent.visual_progress, OnQuestVisualProgress);
            }
            
            _attachedAchievements.Clear();
        }

        #endregion

        public virtual UITexture GetTextureBackground()
        {
            return null;
        }

        virtual protected void OnUpdate()
        {
            // The cursor is set only when the hovered object changes, not every frame.
            if (UICamera.hoveredObject != null && UICamera.hoveredObject != HoveredGameObject)
            {
                HoveredGameObject = UICamera.hoveredObject;

                var button = HoveredGameObject.GetComponent<UiButtonController>();

                if (button != null)
                {
                    // Buttons without their own cursor texture, and non-buttons, get the default
                    // cursor.
                    if (button.cursorTexture != null)
                        Cursor.SetCursor(button.cursorTexture, HotSpot, CursorMode);
                    else
                        Cursor.SetCursor(null, Vector2.zero, CursorMode);
                }
                else
                {
                    Cursor.SetCursor(null, Vector2.zero, CursorMode);
                }
            }
        }

        protected void DetachScreenInfo()
        {
            if (ScreenInfo.OnOrientationChange != null)
            {
                ScreenInfo.OnOrientationChange -= OnResolutionChange;
            }
        }

        protected override void OnDestroyed()
        {
            // Handlers are removed before base teardown so no static orientation callback or quest
            // event reaches this destroyed screen.
            DetachScreenInfo();
            DisableObserveAchievementsUnlocked();
            _confirmExitDialog = null;
            base.OnDestroyed();
        }
    }
}
