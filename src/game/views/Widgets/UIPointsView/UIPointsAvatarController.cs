/*
 * Shows one rated user's avatar on the points bar, with a crown and a pointer placed according to
 * the up flag. A character rating takes its image from the battle character data. Any other user
 * is fetched through AllUsers, and the image loads when OnFriendLoaded receives the result.
 * Activate runs only once: it invokes OnActivate, then either plays a scale pulse for the player's
 * own raised avatar or plays the Animation clip.
 */
using System;
using Assets.framework.models.ratings;
using Assets.framework.models.social_connect;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Widgets.UIPointsView
{
    public class UIPointsAvatarController : MonoBehaviour
    {
        private bool _isActive;
        private bool _up;

        public GameObject AvatarPlace;
        public GameObject Pointer;
        public GameObject Crown;
        public Animation Animation;

        private StateManager _stateManager;
        private UiAvatarView _avatarView;

        public Action OnActivate;

        public FriendRating UserRating { get; private set; }

        public void Init(StateManager stateManager, FriendRating userRating, bool up)
        {
            _up = up;
            _stateManager = stateManager;
            UserRating = userRating;
            Crown.SetActive(_up);
            // An up avatar gets its pointer 50 units below, turned 90 degrees; a side avatar gets
            // it 50 units to the right, turned 180 degrees.
            Pointer.transform.localPosition = !up ? new Vector3(50,0,0) : new Vector3(0, -50, 0);
            Pointer.transform.localRotation = Quaternion.Euler(!up ? new Vector3(0,0,180) : new Vector3(0, 0, 90));
     
            _avatarView = stateManager.Display.AddChild(AvatarPlace, "ui_avatar_view").GetComponent<UiAvatarView>();
            _avatarView.Init(_stateManager,60,60,false,64);

            if (userRating.IsCharacter)
            {
                var character = _stateManager.Views.CharactersView.BattleCharacters[userRating.UserId];
                _avatarView.Load(_stateManager.Display.ResourcesImageUrl + character.AvatarPath, 1);
            } 
            else
            {
                stateManager.AllUsers.Get(UserRating.UserId, OnFriendLoaded);
            }

        }

        private void OnFriendLoaded(SocialConnect socialConnect)
        {
            // A null lookup result leaves the avatar view showing whatever it already had.
            if (socialConnect == null)
            {
                return;
            }
            if (_avatarView != null)
            {
                _avatarView.Load(socialConnect.SocialInfo.PhotUrl, 1);
            }
        }


        public void Activate()
        {
            // Nothing shown here resets _isActive, so later calls do nothing.
            if (_isActive)
            {
                return;
            }
            _isActive = true;
            if (OnActivate != null)
            {
                OnActivate();
            }
            // The pulse is used only when this is the raised avatar and it belongs to the current
            // player; every other avatar plays its Animation.
            if (_up && _stateManager.Player.Id == UserRating.UserId)
            {
                TweenScale ts = GetComponent<TweenScale>() ?? gameObject.AddComponent<TweenScale>();
                ts.from = Vector3.one;
                ts.to = Vector3.one*1.3f;
                ts.duration = 0.3f;
                // The reverse play is added as a one-shot finish callback, so the avatar grows to
                // 1.3x over 0.3 s and then shrinks back once.
                ts.AddOnFinished(ts.PlayReverse, true);
                ts.ResetToBeginning();
                ts.PlayForward();

            } else
            {
                Animation.Play();
            }
        }
    }
}
