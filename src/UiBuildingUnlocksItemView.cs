/*
 * A component with no logic that exposes a title label and a sprite for scene wiring.
 */
using Assets.game.views.Buttons;
using UnityEngine;

public class UiBuildingUnlocksItemView : MonoBehaviour
{
	public UILabel TitleLabel;
	public UISprite ItemSprite;
}
