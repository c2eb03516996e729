using UnityEngine;

/// <summary>
/// Simple script that activates or deactivates an object when the button is pressed.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Button Activate")]
public class UIButtonActivate : MonoBehaviour
{
	/// <summary>
	/// GameObject that will be activated or deactivated.
	/// </summary>

	public GameObject target;

	/// <summary>
	/// Whether the target will be set to active or inactive.
	/// </summary>

	public bool state = true;

	void OnClick ()
	{
		if (target != null)
        {
            // Every click sets the same state rather than toggling, and a null target is ignored.
            NGUITools.SetActive(target, state);
        }
	}
}
