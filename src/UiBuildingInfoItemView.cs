/*
 * Holds the label and sprite references that building info rows fill in; it has no behaviour of
 * its own.
 */
using UnityEngine;

public class UiBuildingInfoItemView : MonoBehaviour
{
    public UILabel TitleLabel;
    public UISprite ItemSprite;
    public UILabel AmountLabel;
    public UILabel AmountAddLabel;
    public UILabel HealthLabel;
    public UILabel LevelLabel;
	
}
