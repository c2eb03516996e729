/*
 * Unity component holding editor-assigned references to full and small tooltip objects, their
 * title and text labels, and an animator; it has no logic.
 */
using UnityEngine;

namespace Assets.game.views.Orientation
{
  public class TooltipOrientationController : MonoBehaviour
  {
    public GameObject FullObject;

    public GameObject SmallObject;

    public UILabel TitleLabel;

    public UILabel SmallTitleLabel;

    public UILabel TextLabel;

    public Animator TooltipAnimator;
  }
}
