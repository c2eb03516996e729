/*
 * Each frame, snaps this object's world position and rotation to Target's, via a transform
 * reference cached in Awake.
 */
using UnityEngine;

public class FollowTransform : MonoBehaviour
{
    public Transform Target;

    private Transform _transform;

    private void Awake()
    {
        _transform = transform;
    }

    private void Update()
    {
        _transform.position = Target.position;
        _transform.rotation = Target.rotation;
    }
}
