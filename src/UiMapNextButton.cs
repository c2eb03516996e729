/*
 * Drives a map navigation arrow button. Init loads the requirement-text prefab, mirrors the button
 * for the "prev" type and starts it in the active look. SetButtonActive swaps the sprites and glow
 * together. ShowRequirement spawns a requirement text as a child, throttled by a countdown that
 * Update lowers each frame. DestroyRequirement removes the most recently spawned text.
 */
using Assets.AssetLib;
using Assets.game.Components;
using Assets.game.stateManager;
using UnityEngine;

public class UiMapNextButton : MonoBehaviour
{
  public Sprite ActiveSprite;
  public Sprite InactiveSprite;
  public Sprite ActiveArrow;
  public Sprite InactiveArrow;
  public SpriteRenderer MainSpriteRender;
  public SpriteRenderer ArrowSpriteRender;
  public GameObject GlowGameObject;

  public float DelayRequirementText = 0.3f;

  private GameObject _requirementTextPrefab;
  private GameObject _requirementGo;
  private StateManager _stateManater;
  private float _currentRequirementTextDelay;

  public void Init(StateManager stateManager, string type = "next")
  {
    _requirementTextPrefab = stateManager.Display.LoadPrefab(ContentConstants.PrefabsNames.UIRequirementText);

    if (type == "prev")
    {
      // A 180 degree turn about Y mirrors the arrow, so one prefab serves both directions.
      transform.eulerAngles = new Vector3(0, 180);
    }
    SetButtonActive(true);
    _stateManater = stateManager;
    // Starting the countdown at its full value means ShowRequirement does nothing for the first
    // DelayRequirementText seconds after Init.
    _currentRequirementTextDelay = DelayRequirementText;
  }

  public void SetButtonActive(bool isActive)
  {
    GlowGameObject.SetActive(isActive);
    MainSpriteRender.sprite = !isActive ? InactiveSprite : ActiveSprite;
    ArrowSpriteRender.sprite = !isActive ? InactiveArrow : ActiveArrow;
  }

  public void ShowRequirement(string requirement)
  {
    if (_currentRequirementTextDelay > 0)
    {
      return;
    }

    // Short texts get one word per line: "Finish level 5 first" has four words, so each space
    // becomes a line break. Longer texts break only after ", ".
    var requirementStr = requirement.Split(' ').Length <= 4 ? 
      requirement.Replace(' ', '\n') :
      requirement.Replace(", ", ",\n");

    // Resetting the countdown here blocks another text for DelayRequirementText seconds.
    _currentRequirementTextDelay = DelayRequirementText;
    _requirementGo = NGUITools.AddChild(gameObject, _requirementTextPrefab);
    _requirementGo.GetComponent<RequirementText>().Init(requirementStr, string.Empty);
  }

  public void PlayClickSound()
  {
    _stateManater.SoundManager.PlayFxSound("map_marker_click");
  }

  public void DestroyRequirement()
  {
    Destroy(_requirementGo);
  }

  private void Update()
  {
    if (_currentRequirementTextDelay > 0)
    {
      _currentRequirementTextDelay -= Time.deltaTime;
    }
  }
}
