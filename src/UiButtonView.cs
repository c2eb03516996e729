/*
 * Holds inspector references to a button's item sprite, background sprite and label.
 */
using UnityEngine;

public class UiButtonView : MonoBehaviour
{
	public UISprite ItemSprite;
	public UISprite Background;

	public UILabel Label;
}
