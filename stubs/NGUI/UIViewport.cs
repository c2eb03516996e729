// Stand-in for NGUI's UIViewport: fits the viewport of the camera on the same object to the screen
// rectangle between topLeft and bottomRight as sourceCamera sees them.
using UnityEngine;

public class UIViewport : MonoBehaviour
{
    public Camera sourceCamera;
    public Transform topLeft;
    public Transform bottomRight;

    public void LateUpdate()
    {
        Camera cam = GetComponent<Camera>();
        if (cam == null || sourceCamera == null || topLeft == null || bottomRight == null) return;
        Vector3 tl = sourceCamera.WorldToScreenPoint(topLeft.position);
        Vector3 br = sourceCamera.WorldToScreenPoint(bottomRight.position);
        float w = Mathf.Max(Screen.width, 1);
        float h = Mathf.Max(Screen.height, 1);
        cam.rect = new Rect(tl.x / w, br.y / h, (br.x - tl.x) / w, (tl.y - br.y) / h);
    }
}
