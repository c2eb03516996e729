/*
 * Sets a cloud animator's integer "State" parameter from a CloudsState value.
 */
using UnityEngine;

public class CloudsView : MonoBehaviour
{
	public Animator CloudsAnimator;
	public float BlinkAmount;

	public void SetState(CloudsState state)
	{
		CloudsAnimator.SetInteger("State", (int)state);
	}
}
