/*
 * After Init, each LateUpdate tilts the object by an angle that depends on its distance from a
 * centre point, with the side of the centre choosing the sign. Stop resets the rotation and turns
 * the effect off until Init is called again.
 */
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.EffectsAnimation.Custom
{
    class WiggleAnimation : MonoBehaviour
    {
        bool _init = false;
        Vector3 _maxRotation;
        Vector3 _center;
        float _legth;
        public void Init(Vector3 maxRotation, Vector3 center, float legth)
        {
            _maxRotation = maxRotation;
            _center = center;
            _legth = legth;
            _init = true;
        }

        void LateUpdate()
        {
            if (!_init)
            {
                return;
            }
            float k;
            Vector3 Angle;
            Vector3 len = _center - transform.localPosition;
            k = len.magnitude;
            // Example: with _legth 100 at distance 50, the left side gets half of maxRotation and
            // the right side gets Lerp(−max, 0, 0.5), which is half of −maxRotation. Lerp clamps,
            // so at distances beyond _legth the tilt stays at full ±maxRotation.
            Angle = _center.x > transform.localPosition.x ? Vector3.Lerp(Vector3.zero, _maxRotation, 1 / _legth * k) : Vector3.Lerp(-_maxRotation, Vector3.zero, 1 - 1 /_legth * k);
            transform.rotation = Quaternion.Euler(Angle);
        }
        public void Stop()
        {
            transform.rotation = Quaternion.Euler(Vector3.zero);
            _init = false;
        }
    }
}
