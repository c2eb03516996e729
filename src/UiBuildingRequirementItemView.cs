/*
 * A component with no logic that exposes a sprite and an amount label for scene wiring.
 */
using Assets.game.views.Buttons;
using UnityEngine;

public class UiBuildingRequirementItemView : MonoBehaviour
{
	public UISprite ItemSprite;
	public UILabel AmountLabel;
}
