using UnityEngine;

namespace Assets.game.views.Map
{
    /// <summary>
    /// Moves its object from the point of the spline nearest "from" to the point nearest "to" in
    /// duration seconds, then turns itself off. With no spline it moves in a straight line.
    /// </summary>
    public class SplineAnimatorTarget : MonoBehaviour
    {
        public Spline spline;
        public Transform from;
        public Transform to;
        public float duration = 1f;

        private float _passedTime;

        public void ResetToStart()
        {
            _passedTime = 0f;
        }

        private void Update()
        {
            if (from == null || to == null)
                return;

            _passedTime += Time.deltaTime;
            var part = duration > 0f ? Mathf.Clamp01(_passedTime / duration) : 1f;
            if (spline != null)
            {
                var start = spline.GetClosestPointParam(from.position, 5, 0, 1, 0.01f);
                var end = spline.GetClosestPointParam(to.position, 5, 0, 1, 0.01f);
                transform.position = spline.GetPositionOnSpline(Mathf.Lerp(start, end, part));
            }
            else
            {
                transform.position = Vector3.Lerp(from.position, to.position, part);
            }

            if (part >= 1f)
                enabled = false;
        }
    }
}
