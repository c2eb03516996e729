/*
 * Shows the side grid and plank objects when the screen is wider than the PointWidth:PointHeight
 * ratio, and hides them otherwise.
 */
using UnityEngine;

public class SideBackground : MonoBehaviour
{
    public GameObject GridLeft;
    public GameObject GridRight;
    public GameObject PlankLeft;
    public GameObject PlankRight;

    public int PointWidth = 4;
    public int PointHeight = 3;

    private bool _active;

	private void FixedUpdate () 
	{
        // Example: at 1920x1080, 3/4 minus 1080/1920 is 0.1875, above the 0.015 margin, so the
        // sides show; an exact 4:3 screen gives 0, so they stay hidden.
        bool active = (float)PointHeight / (float)PointWidth - (float)Screen.height / (float)Screen.width > 0.015f;
        if (active != _active)
        {
            _active = active;
            GridLeft.SetActive(_active);
            PlankLeft.SetActive(_active);
            GridRight.SetActive(_active);
            PlankRight.SetActive(_active);
        }
	}

}
