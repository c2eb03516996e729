// Stand-in for NGUI's UIDragCamera: hands drags on this object to a draggable camera, and keeps
// that camera over its bounds when the drag ends.
using UnityEngine;

public class UIDragCamera : MonoBehaviour
{
    public UIDraggableCamera draggableCamera;

    void OnPress(bool isPressed)
    {
        if (!isPressed && enabled && draggableCamera != null) draggableCamera.ConstrainToBounds(false);
    }

    void OnDrag(Vector2 delta)
    {
        if (enabled && draggableCamera != null) draggableCamera.Drag(delta);
    }
}
