/*
 * Component that destroys its own game object when DoDestroy is called.
 */
using UnityEngine;

namespace Assets.game.views.Field
{
  public class StrikeView : MonoBehaviour
  {
    public void DoDestroy()
    {
      Destroy(gameObject);
    }
  }
}
