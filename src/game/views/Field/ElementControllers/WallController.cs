/*
 * Stretches and rotates a wall mesh between two points, gives it its own material copy, and
 * animates the shader's _FlashPower float with coroutines. Init fades the wall in from 0 toward 1,
 * and Blink flashes from 3 back to 1. Init must run before Blink or SetFlashPower because both
 * write to _material.
 */
using UnityEngine;
using System.Collections;

namespace Assets.game.views.Field.ElementControllers
{
    public class WallController : MonoBehaviour 
    {
        public MeshRenderer WallRenderer;

        private Material _material;

        public void Blink()
        {
            // Stops any running fade or earlier blink, so each blink restarts at 3.
            StopAllCoroutines();
            StartCoroutine(FlashingBlink());
        }

        public void Init(Vector3 from, Vector3 to)
        {
            float length = (from - to).magnitude;
            Vector3 normalized = (from - to).normalized;

            //rotate wall
            float angle = Mathf.Atan2(normalized.y, normalized.x)*Mathf.Rad2Deg;
            // For a horizontal wall from (0,0) to (100,0), from - to = (-100,0), which gives an
            // angle of 180 and so 360. A vertical wall from (0,100) to (0,0) gives 90 and so 270,
            // which takes the other branch.
            int intAngle = Mathf.CeilToInt(angle) + 180;

            if (intAngle % 180 == 0)
            {
                WallRenderer.transform.localScale = Vector3.one * 140;
                transform.localRotation = Quaternion.Euler(0, intAngle, 0);
            }
            else
            {
                WallRenderer.transform.localScale = Vector3.one * 150;
                transform.localRotation = Quaternion.Euler(0, -intAngle, intAngle);
            }
            transform.localPosition = from;

            //scale wall
            float scale = length / 140.0f;
            transform.localScale = new Vector3(scale, 1, 1);

            // The copy means flash changes affect only this wall, not others sharing the material.
            _material = new Material(WallRenderer.material);
            WallRenderer.material = _material;
            _material.SetTextureScale("_MainTex", new Vector2(0.5f * scale, 1));

            StartCoroutine(FlashingAnimate(0.0f, 1.0f, 0.2f));

            float toRowPos = 0f;
            // Takes the row position of whichever endpoint has the smaller y.
            if (to.y > from.y)
            {
                toRowPos = ElementView.GetRowPosition(from);
            }
            else
            {
                toRowPos = ElementView.GetRowPosition(to);
            }
            ChangeSortingOrder((int)(200f * toRowPos) + 2500);
        }

        protected IEnumerator FlashingAnimate(float start, float end, float step)
        {
            float flash = start;
            // Moves toward end in either direction and exits once end is reached or passed. For
            // example, stepping -0.5 from 3 sets 3, 2.5, 2 and 1.5.
            while ((Mathf.Sign(step) == 1 && flash < end) || (Mathf.Sign(step) != 1 && flash > end))
            {
                SetFlashPower(flash);
                yield return new WaitForSeconds(0.05f);
                flash += step;
            }
        }

        protected IEnumerator FlashingBlink()
        {
            SetFlashPower(3f);
            yield return StartCoroutine(FlashingAnimate(3f, 1f, -0.5f));
            // The loop never writes the end value itself, so this sets the resting power
            // explicitly.
            SetFlashPower(1f);
        }

        public void SetFlashPower(float power)
        {
            _material.SetFloat("_FlashPower", power);
        }

        /// <summary>
        /// Adds to the existing order rather than replacing it, and does nothing if no renderer is
        /// assigned.
        /// </summary>
        public void ChangeSortingOrder(int order)
        {
            if (WallRenderer != null)
            {
                WallRenderer.sortingLayerName = "Element";
                WallRenderer.sortingOrder += order;
            }
        }
    }
}
