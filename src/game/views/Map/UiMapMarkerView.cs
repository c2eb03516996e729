/*
 * Renders one battle marker on the PvE map. Init stores the map, zone, battle and progress context
 * and picks the pin sprite from the battle's score and requirement check. It then builds the
 * stars, target bubble, blueprint award and friend avatars, and subscribes to NGUI press, hover
 * and click events. A hover, or a press held for 0.3 s, borrows a preview item from
 * BattlePreviewPool and drops it when the item reports itself disabled. A click opens a level
 * dialog when the requirement is met, shows throttled requirement text otherwise, and then hides
 * the global map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using assets.framework.core.factories;
using Assets.AssetLib;
using Assets.framework.models.pve_maps.zones;
using Assets.framework.models.pve_maps.zones.battles;
using Assets.framework.models.ratings;
using Assets.game.Components;
using Assets.game.modelsView.pve_maps.zones.battles;
using Assets.game.stateManager;
using Assets.game.views.Map.BattlePreview;
using Assets.game.views.requirements.requirementStrings;
using UnityEngine;
using Assets.framework.models.pve_maps;

namespace Assets.game.views.Map
{
  public class UiMapMarkerView : MonoBehaviour
  {
    /// <summary>
    /// Indexed as 0 unlocked, 1 locked and 2 active; Init, UpdateView and AnimateUnlock all rely on
    /// this order.
    /// </summary>
    public Sprite[] ArraySprites;
    public SpriteRenderer PinSpriteRender;
    public SpriteRenderer[] Stars = new SpriteRenderer[4];
    public Animator StarsAnimator;
    public string PinSprite = "";
    public string CurrentPinSprite = "";
    public string DisabledPinSprite = "";
    public GameObject StarsGo;
    public GameObject BubbleLeftPlacer;
    public GameObject BubbleRightPlacer;
    public GameObject BlueprintPlacer;
    public GameObject SectorBounds { get; set; }

    public TextMesh CurrentLevelTextMesh;

    public GameObject FriendMarkerPrefab;
    public FriendMarkersController FriendMarkers;

    public float DelayRequirementText = 0.3f;

    public GameObject UnlockFx;

    private PveMap _pveMap;
    private Zone _zone;
    private PveBattle _pveBattle;
    private PveBattle _passedPveBattle;
    private PveBattle _unlockedPveBattle;
    private StateManager _stateManager;
    private BattleView _battleView;
    private GlobalMap _globalMap;
    private GameObject _requirementTextPrefab;
    private GameObject _requirementGo;
    /// <summary>
    /// Seconds left before another requirement text may appear; Update lowers it each frame and
    /// OnMarkerClick checks it.
    /// </summary>
    private float _currentRequirementTextDelay;
    private BattlePreviewItem _battlePreviewItem;
    private Timer _pressTimer;
    /// <summary>
    /// Set when a held press has opened the preview, so the click that follows the release is
    /// swallowed.
    /// </summary>
    private bool _markerPreessed;
    private Zone _lastOpenBattleZone;
    private PveBattle _lastOpenPveBattle;
    /// <summary>
    /// When true, a just-passed battle shows its stars directly instead of replaying the unlock
    /// effect.
    /// </summary>
    private bool _playerMarkerIsMoved;

    public void Init(StateManager stateManager, GlobalMap globalMap, Spline roadSpline, PveMap pveMap, Zone zone, PveBattle pveBattle,
      BattleView battleView, PveBattle passedPveBattle, Zone lastOpenBattleZone, PveBattle lastOpenPveBattle, PveBattle unlockedPveBattle, bool playerMarkerIsMoved)
    {
      _playerMarkerIsMoved = playerMarkerIsMoved;

      _stateManager = stateManager;
      _pveMap = pveMap;
      _zone = zone;
      _pveBattle = pveBattle;
      _battleView = battleView;
      _passedPveBattle = passedPveBattle;
      _lastOpenBattleZone = lastOpenBattleZone;
      _lastOpenPveBattle = lastOpenPveBattle;
      _unlockedPveBattle = unlockedPveBattle;

      _globalMap = globalMap;
      _currentRequirementTextDelay = DelayRequirementText;

      _requirementTextPrefab = _stateManager.Display.LoadPrefab(ContentConstants.PrefabsNames.UIRequirementText);
      CurrentLevelTextMesh.text = _battleView.Title;

      bool recuirementCheck = pveBattle.Requirement.Check();

      // Case choice: a score of 0 with the requirement met gives sprite 2, the playable but
      // unplayed battle. Otherwise the sprite is 0 if the requirement is met and 1 if not, so
      // score 120 with a met requirement gives 0.
      if (pveBattle.Score == 0 && recuirementCheck != false)
      {
        PinSpriteRender.sprite = ArraySprites[2];
      }
      else
      {
        if (recuirementCheck)
        {
          PinSpriteRender.sprite = ArraySprites[0];
        }
        else
        {
          PinSpriteRender.sprite = ArraySprites[1];
        }
      }
      
      InitStars();

      // The collider has to be on for NGUI to deliver the press, hover and click events wired
      // below.
      GetComponent<Collider>().enabled = true;

      InitTarget();
      InitAwards();
      LoadFriendMarkers();

      // Events are wired last, after every field the handlers read has been assigned.
      UIEventListener.Get(gameObject).onPress += OnMarkerPress;
      UIEventListener.Get(gameObject).onHover += OnMarkerHover;
      UIEventListener.Get(gameObject).onClickCustom += OnMarkerClick;
    }

    public void UpdateView(MarkerState state)
    {
      switch (state)
      {
        case MarkerState.Active:
          PinSpriteRender.sprite = ArraySprites[2];
          break;
        case MarkerState.Locked:
          PinSpriteRender.sprite = ArraySprites[1];
          break;
        case MarkerState.Unlocked:
          PinSpriteRender.sprite = ArraySprites[0];
          break;
      }
    }
    
    private void LoadFriendMarkers()
    {
      var friendRatings = new List<FriendRating>();

      // Ratings are nested map → zone → battle dictionaries. Each level is checked before
      // indexing, so a missing key leaves the list empty instead of throwing.
      if (_stateManager.Ratings.FriendsPveRatings.ContainsKey(_pveMap.Id) &&
          _stateManager.Ratings.FriendsPveRatings[_pveMap.Id].ContainsKey(_zone.Id) &&
          _stateManager.Ratings.FriendsPveRatings[_pveMap.Id][_zone.Id].ContainsKey(_pveBattle.Id))
      {
        friendRatings = _stateManager.Ratings.FriendsPveRatings[_pveMap.Id][_zone.Id][_pveBattle.Id];
      }

      int num = 0;

      foreach (FriendRating friendRating in friendRatings)
      {
        // The player's own rating is skipped; only friends get markers.
        if (friendRating.UserId == _stateManager.Player.SocialConnect.SocialInfo.Uid)
        {
          continue;
        }
        
        string mapId = "-1";
        string zoneId = "-1";
        string battleId = "-1";

        // The ids start as "-1" and are filled by reference. A friend is shown only when their
        // last battle is this zone and battle.
        bool dataExist = _stateManager.Ratings.GetFriendsLastBattle(friendRating.UserId, ref mapId, ref zoneId, ref battleId);
							
        if (dataExist)
        {
          if (zoneId != _zone.Id || battleId != _pveBattle.Id) 
            continue;
          num++;

          var friendMarkerGO = Instantiate(FriendMarkerPrefab) as GameObject;
          friendMarkerGO.name = "friend_marker_" + friendRating.UserId;

          var friendMarkerView = friendMarkerGO.GetComponent<UiFriendMarkerView>();
          friendMarkerView.Init(_stateManager, friendRating.UserId, 86, 86);

          int currIndex = 0;
										
          // The first three matching friends fill places 1 to 3, with sorting orders lowered by 0,
          // 10 and 20 so that later ones draw behind. For example, a third friend's renderer at
          // order 5 ends at -15.
          switch (num)
          {
            case 1:
              friendMarkerGO.transform.parent = FriendMarkers.MarkerPlace1.transform;
              break;
            case 2:
              friendMarkerGO.transform.parent = FriendMarkers.MarkerPlace2.transform;
              currIndex = -10;
              break;
            case 3:
              friendMarkerGO.transform.parent = FriendMarkers.MarkerPlace3.transform;
              currIndex = -20;
              break;
          }

          friendMarkerGO.transform.localPosition = Vector3.one;
          friendMarkerGO.transform.localScale = Vector3.one;
          friendMarkerGO.transform.localRotation = Quaternion.identity;

          var childrenRenderers = friendMarkerGO.GetComponentsInChildren<SpriteRenderer>();
          foreach (var childRenderer in childrenRenderers)
          {
            childRenderer.sortingOrder += currIndex;
          }
										
          // No more than three friend markers are placed.
          if (num >= 3) 
            break;
        }
      }
    }

    /// <summary>
    /// True only when a battle was just passed and this marker's battle is the one it unlocked,
    /// compared by reference.
    /// </summary>
    private bool IsUnlockedBattle()
    {
      if (_passedPveBattle != null && _unlockedPveBattle != null && _pveBattle == _unlockedPveBattle)
      {
        return true;
      }
      return false;
    }

    private void InitAwards()
    {
      // The blueprint appears only for an unplayed battle that has items. It is skipped under
      // version "pvp_start_c" while tutorial "2" is incomplete.
      if (_battleView.Items.Length == 0 || _pveBattle.Score != 0 || 
        (_stateManager.Player.Versions.Check("pvp_start_c") && !_stateManager.Player.Tutorials["2"].IsCompleted()))
      {
        return;
      }

      if (!_battleView.Items[0].Requirement.Check())
      {
        return;
      }

      // It is also skipped for the last open battle itself.
      if (_lastOpenBattleZone == _zone && _lastOpenPveBattle == _pveBattle)
      {
        return;
      }

      var blueprintPrefab = _stateManager.Display.LoadPrefab(_battleView.Items[0].Prefab);
      var blueprintGo = Instantiate(blueprintPrefab) as GameObject;
      var blueprintView = blueprintGo.GetComponent<UiBlueprintView>();
      blueprintView.Init(_stateManager, _battleView.Items[0], IsUnlockedBattle());

      blueprintGo.transform.parent = BlueprintPlacer.transform;
      blueprintGo.transform.localScale = Vector3.one;
      blueprintGo.transform.localPosition = BlueprintPlacer.transform.localPosition;
    }

    private void InitTarget()
    {
      BubbleLeftPlacer.SetActive(false);
      BubbleRightPlacer.SetActive(false);

      // && binds tighter than ||, so the target is hidden when ("pvp_start_c" and tutorial "2"
      // incomplete) or "pvp_start_d".
      var isHideTarget = _stateManager.Player.Versions.Check("pvp_start_c") && !_stateManager.Player.Tutorials["2"].IsCompleted() ||
                         _stateManager.Player.Versions.Check("pvp_start_d");

      if (string.IsNullOrEmpty(_battleView.MapTarget) || isHideTarget) return;

      // The bubble is shown only in the last open zone, for unplayed battles whose numeric id is
      // at least the last open one's. For example, last open "7" and this battle "9" shows it.
      // int.Parse throws on non-numeric ids.
      if (_zone == _lastOpenBattleZone && int.Parse(_lastOpenPveBattle.Id) <= int.Parse(_battleView.Id) && _pveBattle.Score == 0)
      {
        var targetPrefab = _stateManager.Display.LoadPrefab(_battleView.MapTarget);
        var targetGo = Instantiate(targetPrefab) as GameObject;
        var target = targetGo.transform;

        switch (_battleView.MapTargetPosition)
        {
          case "left":
            BubbleLeftPlacer.SetActive(true);
            target.parent = BubbleLeftPlacer.transform;
            break;
          case "right":
            BubbleRightPlacer.SetActive(true);
            target.parent = BubbleRightPlacer.transform;
            break;
        }

        target.localPosition = Vector3.zero;
        target.localScale = Vector3.one;
      }
    }

    private void InitStars()
    {
      // Unplayed or locked battles hide every star and run no animation.
      if (_pveBattle.Score == 0 || !_pveBattle.Requirement.Check())
      {
        foreach (var star in Stars)
        {
          star.gameObject.SetActive(false);
        }
        return;
      }

      int starsNum = GetStarsNumber();
      // Builds the animator trigger name: 1 gives "1Star", 3 gives "3Stars", and 0 gives "0Star".
      string starsSuffix = starsNum < 2 ? "Star" : "Stars";
      string triggerState = starsNum + starsSuffix;

      // A battle just passed, with the player marker not moved, plays the unlock particles and
      // then the delayed "_Show" animation. Any other battle jumps to its "_Active" state.
      if (_pveBattle == _passedPveBattle && !_playerMarkerIsMoved)
      {
        var unlockFxGo = NGUITools.AddChild(gameObject, UnlockFx);
        unlockFxGo.GetComponent<ParticleSystem>().Play();
        StartCoroutine(AnimateStars(triggerState + "_Show"));
      }
      else
      {
        StarsAnimator.SetTrigger(triggerState + "_Active");
      }
    }

    /// <summary>
    /// Stars holds score thresholds, and the result is the position of the last threshold the score
    /// reaches. With [100, 200, 300] and a score of 250, indexes 0 and 1 pass, so the result is 2.
    /// </summary>
    public int GetStarsNumber()
    {
      var timestars = 0;
      for (int i = 0; i < _pveBattle.Stars.Count; ++i)
      {
        var star = _pveBattle.Stars[i];
        if (_pveBattle.Score >= star)
        {
          timestars = i + 1;
        }
      }
      return timestars;
    }

    private IEnumerator AnimateStars(string trigger)
    {
      // The show trigger fires one second after the coroutine starts.
      yield return new WaitForSeconds(1);
      StarsAnimator.SetTrigger(trigger);
    }

    public void OnMarkerHover(GameObject go, bool isOver)
    {
      // The preview is offered only for played, unlocked battles while a pool exists.
      if (_pveBattle.Score == 0 || !_pveBattle.Requirement.Check() || BattlePreviewPool.Instance == null) return;

      if (isOver)
      {
        // An item already borrowed is shown again rather than taking a second one; Take returning
        // null means nothing is shown.
        if (_battlePreviewItem != null)
        {
          _battlePreviewItem.Show();
        }
        else
        {
          _battlePreviewItem = BattlePreviewPool.Instance.Take();
          if (_battlePreviewItem == null) return;

          _battlePreviewItem.Prepare(_stateManager, _battleView);
          _battlePreviewItem.CachedGo.SetActive(true);
          _battlePreviewItem.LocatePreview(SectorBounds, transform);
          // The reference is cleared through OnItemDisabled when the pool takes the item back.
          _battlePreviewItem.OnItemDisabled += OnItemDisabled;
          _battlePreviewItem.Show();
        }
      }
      else
      {
        if (_battlePreviewItem == null) return;
        _battlePreviewItem.Hide();
      }
    }

    private void OnMarkerPress(GameObject go, bool state)
    {
      if (state)
      {
        // Each press down clears the hold flag and restarts the 0.3 s timer. No timer starts while
        // a preview is already borrowed.
        _markerPreessed = false;
        if (_battlePreviewItem != null) return;
        if(_pressTimer != null)
          _pressTimer.Dispose();
        _pressTimer = Timer.Create(0.3f, obj =>
        {
          OnMarkerHover(go, true);
          _markerPreessed = true;
        }, true);
      }
      else
      {
        if(_pressTimer != null)
          _pressTimer.Dispose();
        // Releasing cancels a pending hold and hides the preview.
        OnMarkerHover(go, false);
      }
    }

    private void OnItemDisabled(BattlePreviewItem battlePreviewItem)
    {
      // Unsubscribes from the stored item, not from the argument, and then forgets it so the next
      // hover takes a fresh one.
      _battlePreviewItem.OnItemDisabled -= OnItemDisabled;
      _battlePreviewItem = null;
    }

    private void OnMarkerClick(GameObject go)
    {
      // Clicks are ignored while any dialog is open or right after a held press.
      if (_stateManager.Display.CurrentDialog != null || _markerPreessed)
      {
        return;
      }
      gameObject.GetComponent<Animator>().SetTrigger("Clicked");

      // The click animation has already played; during a tutorial, played battles open nothing.
      if (_stateManager.TutorialDirector.IsEnabled && _pveBattle.Score > 0)
      {
        return;
      }

      string dialog;
      
      if (_pveBattle.Requirement.Check())
      {
        // Battles with BattleActions use the special dialog variant.
        dialog = _battleView.BattleActions.Count == 0 ? "UILevelDialog" : "UILevelDialogSpecial";
        _stateManager.Display.ShowDialog(dialog, new Dictionary<string, object>
        {
          {"pveMap", _pveMap},
          {"zone", _zone},
          {"battle", _pveBattle},
          {"battleView", _battleView}
        });
      }
      else
      {
        // Locked battles show requirement text at most once every DelayRequirementText seconds.
        if (_currentRequirementTextDelay <= 0)
        {
          _currentRequirementTextDelay = DelayRequirementText;

          _requirementGo = NGUITools.AddChild(gameObject, _requirementTextPrefab);
          var requirementView =
            (RequirementStringView) FactoryManager.Instance.Build(typeof (RequirementStringView), _pveBattle.Requirement.Id(), _stateManager, _pveBattle.Requirement);
          var requirementStr = requirementView.RequirementRichTextString;

          // Same wrap rule as the map arrow button: four words or fewer go one per line, and
          // longer texts break after commas.
          requirementStr = requirementStr.Split(' ').Length <= 4 ? 
            requirementStr.Replace(' ', '\n') : 
            requirementStr.Replace(", ", ",\n");

          _requirementGo.GetComponent<RequirementText>().Init(requirementStr, string.Empty);
        }
      }
      // Reached by every click past the early returns, whichever branch ran.
      _globalMap.Hide();
    }

    public void PlayUnlockAnimation()
    {
      StartCoroutine(AnimateUnlock());
    }

    /// <summary>
    /// Sequence: locked, then 0.5 s later the unlock effect and the unlocked sprite, then 0.5 s
    /// later the active sprite. The effect sits under the first UIRoot and follows the marker
    /// through FollowTransform.
    /// </summary>
    public IEnumerator AnimateUnlock()
    {
      PinSpriteRender.sprite = ArraySprites[1];
      yield return new WaitForSeconds(0.5f);

      var go = NGUITools.AddChild(UIRoot.list[0].gameObject, UnlockFx);
      var follow = go.AddComponent<FollowTransform>();
      follow.Target = transform;
      PinSpriteRender.sprite = ArraySprites[0];
      yield return new WaitForSeconds(0.5f);

      PinSpriteRender.sprite = ArraySprites[2];
    }

    public void PlayClickSound()
    {
      _stateManager.SoundManager.PlayFxSound("map_marker_click");
    }

    private void Update()
    {
      if (_currentRequirementTextDelay > 0)
      {
        _currentRequirementTextDelay -= Time.deltaTime;
      }
    }

    /// <summary>
    /// Releases the stored references and disposes a pending press timer.
    /// </summary>
    public void OnDestroy()
    {
      _stateManager = null;
      _pveMap = null;
      _zone = null;
      _pveBattle = null;
      _battleView = null;
      _passedPveBattle = null;
      _lastOpenBattleZone = null;
      _lastOpenPveBattle = null;
      _unlockedPveBattle = null;
      _globalMap = null;
      _requirementTextPrefab = null;

      if (_pressTimer != null)
      {
        _pressTimer.Dispose();
      }
      _pressTimer = null;

      FriendMarkers = null;
      ArraySprites = null;
      PinSpriteRender = null;
      Stars = null;
    }
  }
}
