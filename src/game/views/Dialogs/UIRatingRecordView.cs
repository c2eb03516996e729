/*
 * Shows one row of a rating list: place, name, score icon and score, avatar, and a "see" button.
 * Init fills the fixed fields from its arguments, requests the user's name and photo through
 * AllUsers, and wires the button to the UiGetFriendViewButton, which receives the view and load
 * callbacks. Tapping another player's row toggles a visit object. The static ActiveRecords list
 * makes showing it on one row hide it on the others. The player's own row gets a fixed highlight
 * and no tap handler.
 */
namespace Assets.game.views.Dialogs
{
    using System;
    using System.Collections.Generic;
    using Assets.game.modelsView.content;
    using Assets.game.stateManager;
    using Assets.game.views.Buttons;
    using Assets.game.views.Widgets;
    using Assets.framework.models.social_connect;
    using UnityEngine;

	public class UIRatingRecordView : MonoBehaviour
	{
        #region UI-objects

        public UILabel PlaceInRating;
        public UILabel PlayerName;
        public UILabel PlayerRatingScores;
        public UISprite PlayerRatingSprite;

        public UISprite Background;
        
        public GameObject DetailedButtonPlacer;
        public GameObject AvatarPlacer;
        public int AvatarSize;
        public UiGetFriendViewButton Button;

        public Color EvenColor;
        public Color OddColor;

        #endregion

	    private int _score;
	    private StateManager _stateManager;
        private Action _onClickView;
        private Action<bool> _onLoad;
	    private UiAvatarView _avatarView;

        #region VisitObjAndColliderFields

        public Animation VisitObjAnimation;
        public GameObject VisitObjRoot;
        private bool _isVisitObjShow = false;
        /// <summary>
        /// Shared by all instances: the rows currently showing the visit object. ShowVisitButton
        /// leaves only itself in the list.
        /// </summary>
        protected static List<UIRatingRecordView> ActiveRecords = new List<UIRatingRecordView>();

        #endregion

	    private string _userId;
        public void Init(StateManager stateManager, string userId, int score, int place, bool isHighlighted, Action onClickView, Action<bool> onLoad, bool isEven = true)
        {
            _stateManager = stateManager;
            _userId = userId;
            _score = score;
            _onClickView = onClickView;
            _onLoad = onLoad;

            // A place of -1 is shown as "..."; otherwise the number gets a trailing dot, so 7
            // becomes "7.".
            if (place == -1)
                PlaceInRating.text = "...";
            else 
                PlaceInRating.text = place + ".";
            PlayerRatingScores.text = score.ToString();
            
            // When the "pve_start_a" version check fails, the medium pvp icon is used; otherwise
            // the medium experience icon.
            string iconName = !_stateManager.Player.Versions.Check("pve_start_a") ? _stateManager.Views.StaticResourcesView["pvp"].IconMedium : _stateManager.Views.ExperiencesView["experience"].IconMedium;
            ContentView content = _stateManager.Views.ContentsView[iconName];
            PlayerRatingSprite.atlas = _stateManager.Display.LoadAtlas(content);
            PlayerRatingSprite.spriteName = content.Sprite;

            GameObject avatarView = stateManager.Display.AddChild(AvatarPlacer, "ui_avatar_view");
            _avatarView = avatarView.GetComponent<UiAvatarView>();
            _avatarView.Init(stateManager, AvatarSize, AvatarSize);
            
            // The name stays blank until OnUserLoaded fills it.
            PlayerName.text = string.Empty;
            stateManager.AllUsers.Get(userId, OnUserLoaded);

            ButtonPlacer placer = DetailedButtonPlacer.GetComponent<ButtonPlacer>();
            GameObject instance = _stateManager.Display.AddChild(DetailedButtonPlacer.gameObject, "button_" + placer.ButtonSize + "_" + placer.ButtonType);
            UiButtonTextController button = instance.GetComponent<UiButtonTextController>();
            instance.AddComponent<UIDragScrollView>();
            button.Init(_stateManager, placer);

            button.TextLabel.text = Localization.Get("ui-rating_button_see");
            // The created button's click is forwarded to Button, which is initialized just below;
            // the click can only fire later, so this order works.
            UIEventListener.Get(button.gameObject).onClickCustom += Button.OnGetFriendViewClicked;

            Button.Init(_stateManager, userId, _score);
            Button.OnLoadFriend = _onLoad;
            Button.OnClickButton = _onClickView;
            // isEven false selects OddColor, anything else EvenColor.
            Background.color = isEven == false ? OddColor : EvenColor;
            
            // Only other players' rows react to taps; the player's own row gets a fixed blue
            // background and white text instead.
            if (userId != _stateManager.Player.Id)
            {
                UIEventListener.Get(gameObject).onClickCustom += OnRecordClick;
            }
            else
            {
                Background.color = new Color32(0, (byte)160, (byte)210, (byte)255);
                PlaceInRating.color = Color.white;
                PlayerName.color = Color.white;
                PlayerRatingScores.color = Color.white;
            }
        }

        private void OnRecordClick(GameObject go)
        {
            if (_isVisitObjShow)
                HideVisitButton(true);
            else
                ShowVisitButton();
        }

        private void ShowVisitButton()
        {
            // Hides the visit object on every listed row without touching the list, then replaces
            // the list with this row alone.
            foreach (UIRatingRecordView record in ActiveRecords)
            {
                record.HideVisitButton(false);
            }
            ActiveRecords.Clear();
            ActiveRecords.Add(this);
            VisitObjAnimation.Play("RatingView_Visit_Appear");
            _isVisitObjShow = true;
        }

        public void HideVisitButton(bool onDClick = false)
        {
            // With true, as passed when the row's own tap hides it, the row is removed from the
            // shared list; ShowVisitButton passes false because it clears the list right after.
            if (onDClick && ActiveRecords.Contains(this))
                ActiveRecords.Remove(this);

            // An inactive object does not run the animation, so its root is switched off directly.
            if (!gameObject.activeInHierarchy)
            {
                VisitObjRoot.SetActive(false);
            }
            else
            {
                VisitObjAnimation.Play("RatingView_Visit_Disappear");
            }
            _isVisitObjShow = false;
        }

        public void OnDestroy()
        {
            if (_stateManager != null)
            {
                _stateManager.AllUsers.RemoveCallback(_userId, OnUserLoaded);
            }

            // The friend-view button's cleanup is called explicitly from here.
            Button.OnDestroy();

            if (ActiveRecords != null)
            {
                // Destroying any row clears the whole shared list, not just this row's entry.
                ActiveRecords.Clear();
            }
        }

        public void SetButtonActive(bool isActive)
        {
            Button.SetButtonActive(isActive);
        }

        private void OnUserLoaded(SocialConnect socialConnect)
        {
            // The callback may arrive after the label is destroyed or with no data.
            if (PlayerName == null || socialConnect == null) return;

            PlayerName.text = socialConnect.SocialInfo.Name;

            if (_avatarView != null)
            {
                // The avatar is loaded only if the avatar view still exists.
                _avatarView.Load(socialConnect.SocialInfo.PhotUrl);
            }
        }
	}
}
