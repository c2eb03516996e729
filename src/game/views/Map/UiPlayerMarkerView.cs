/*
 * Shows the player's avatar on the map and moves it with a SplineAnimatorTarget. Awake keeps the
 * animator off until SetPosition or SetTarget turns it on. Init builds the avatar widget and asks
 * for the current user's profile, and the photo loads when that profile arrives.
 */
using System.Linq;
using Assets.AssetLib;
using Assets.framework.models.social_connect;
using Assets.game.Components;
using Assets.game.stateManager;
using Assets.game.views.Widgets;
using UnityEngine;

namespace Assets.game.views.Map
{
  public class UiPlayerMarkerView : MonoBehaviour
  {
    private UiAvatarView _avatarView;
    public GameObject Avatar;
    public GameObject AvatarPlace;
    private SplineAnimatorTarget _splineAnimator;

    private int _width;
    private int _height;

    private void Awake()
    {
      _splineAnimator = GetComponent<SplineAnimatorTarget>();
      _splineAnimator.enabled = false;
    }

    public void Init(StateManager stateManager, int width = 50, int height = 50)
    {
      _width = width;
      _height = height;
      _avatarView = stateManager.Display.AddChild(AvatarPlace, ContentConstants.AssetSourceNames.ui_avatar_view)
        .GetComponent<UiAvatarView>();
      _avatarView.Init(stateManager, _width, _height, false, 64, false);

      stateManager.AllUsers.Get(stateManager.Service.Uid, OnUserLoaded);
    }

    private void OnUserLoaded(SocialConnect socialConnect)
    {
      // A null profile leaves the avatar without a photo.
      if(socialConnect == null)
        return;

      if (_avatarView != null)
      {
        _avatarView.Load(socialConnect.SocialInfo.PhotUrl);
      }
    }

    public void SetPosition(Transform target)
    {
      transform.position = target.position;
      // Start and end are both the target, so the marker sits at the target without travelling.
      _splineAnimator.from = target;
      _splineAnimator.to = target;
      _splineAnimator.ResetToStart();
      _splineAnimator.enabled = true;
    }

    public void SetTarget(Transform target)
    {
      _splineAnimator.enabled = true;
      // Only the end point changes, so the marker runs from the previous start point to the new
      // target.
      _splineAnimator.to = target;
      _splineAnimator.ResetToStart();
    }
  }
}
