/*
 * Fades a group of child renderers in and out by driving the alpha of their material colours, and
 * can switch off four optional arrow objects. SetColor collects the materials of every child
 * renderer once, including inactive ones, tints them, and by default calls Show. Show and Hide run
 * the Appear and Disappear coroutines, while ShowImmediately and HideImmediately jump straight to
 * the end state. Each of these four stops any running coroutine first, so a new request replaces
 * an unfinished fade. _isShowing records the requested state, not whether a fade has completed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;

namespace Assets.game.views.Field.AnimationViews.EffectsAnimation.Custom
{
    public class ZoneHighlighterController : MonoBehaviour
    {
        public GameObject TopArrow;
        public GameObject BottomArrow;
        public GameObject LeftArrow;
        public GameObject RightArrow;

        #region Parameteres
        /// <summary>
        /// Material instances cached on the first SetColor call and shared by every fade. While it
        /// is empty, the show and hide methods only toggle renderers and change no alpha.
        /// </summary>
        private List<Material> _materials = new List<Material>();

        private bool _isShowing;
        /// <summary>
        /// Colour from the last SetColor call; its alpha is the peak opacity that Appear and
        /// ShowImmediately bring the materials to.
        /// </summary>
        private Color _color;
        public bool IsShow
        {
            get
            {
                return _isShowing;
            }
        }
        #endregion

        public void SetColor(Color color, bool isShow = true)
        {
            _color = color;
            // Materials are gathered only on the first call; later calls reuse the cached list, so
            // renderers added afterwards are not tinted.
            if (_materials.Count == 0)
            {
                Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
                foreach (Renderer renderer in renderers)
                {
                    Material[] materials = renderer.materials;
                    foreach (Material m in materials)
                    {
                        if (!_materials.Contains(m))
                        {
                            _materials.Add(m);
                        }
                    }
                }
            }

            // With no materials there is nothing to tint, and Show is not triggered either.
            if (_materials.Count == 0) return;

            foreach (Material mat in _materials)
            {
                mat.color = color;
            }

            // Show does nothing while already showing, so recolouring a visible highlighter
            // changes its colour at once without a new fade-in.
            if (isShow) Show();
        }

        public void TurnOffArrows()
        {
            if (TopArrow != null)
            {
                TopArrow.SetActive(false);
            }
            if (BottomArrow != null)
            {
                BottomArrow.SetActive(false);
            }
            if (LeftArrow != null)
            {
                LeftArrow.SetActive(false);
            }
            if (RightArrow != null)
            {
                RightArrow.SetActive(false);
            }
        }

        public void Show(float time = 0.5f)
        {
            // Repeated Show calls are ignored while showing or fading in. The flag is set
            // immediately, so Hide can interrupt the fade-in.
            if (_isShowing == false)
            {
                StopAllCoroutines();
                StartCoroutine(Appear(time));
                _isShowing = true;
            }
        }

        public void ShowImmediately()
        {
            StopAllCoroutines();

            Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
            foreach (Renderer renderer in renderers)
            {
                renderer.enabled = true;
            }

            foreach (Material mat in _materials)
            {
                Color matColor = mat.color;
                // Only alpha is restored, to the SetColor alpha capped at 1, and the tinted RGB is
                // kept.
                matColor.a = Mathf.Min(_color.a, 1.0f);
                mat.color = matColor;
            }

            _isShowing = true;
        }

        public void HideImmediately()
        {
            StopAllCoroutines();

            Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
            foreach (Renderer renderer in renderers)
            {
                renderer.enabled = false;
            }

            foreach (Material mat in _materials)
            {
                Color matColor = mat.color;
                matColor.a = 0.0f;
                mat.color = matColor;
            }

            _isShowing = false;
        }

        public void Hide(float time = 0.5f)
        {
            if (_isShowing == true)
            {
                // The flag is cleared before the fade starts, so a Show right after Hide begins a
                // fresh fade-in that cancels this one.
                _isShowing = false;
                StopAllCoroutines();
                // Coroutines cannot start on an inactive object; in that case the alpha and the
                // renderers are left unchanged.
                if (gameObject.activeInHierarchy)
                    StartCoroutine(Disappear(time));
            }
        }

        private IEnumerator Appear(float time)
        {
            foreach (Material mat in _materials)
            {
                // Alpha is zeroed before the renderers are enabled, so the first visible frame is
                // transparent.
                Color matColor = mat.color;
                matColor.a = 0.0f;
                mat.color = matColor;
            }

            yield return new WaitForEndOfFrame();

            Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
            foreach (Renderer renderer in renderers)
            {
                renderer.enabled = true;
            }

            float currTime = time;
            while (currTime >= 0.0f)
            {
                foreach (Material mat in _materials)
                {
                    Color matColor = mat.color;
                    // Alpha climbs from 0 to _color.a as currTime counts down. For example, with
                    // time 0.5 and _color.a 0.8, currTime 0.25 gives 0.8 - 0.8*0.25/0.5 = 0.4.
                    matColor.a = _color.a - _color.a * currTime / time;
                    mat.color = matColor;
                }
                currTime -= Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            yield break;
        }

        private IEnumerator Disappear(float time)
        {
            float currTime = time;
            while (currTime >= 0.0f)
            {
                foreach (Material mat in _materials)
                {
                    Color matColor = mat.color;
                    // This is the reverse of Appear's ramp: with time 0.5 and _color.a 0.8,
                    // currTime 0.125 gives 0.25*0.8 = 0.2.
                    matColor.a = (currTime / time) * _color.a;
                    mat.color = matColor;
                }
                currTime -= Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            // Renderers are disabled only after the fade ends; a Show that interrupts the fade
            // skips this step.
            Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
            foreach (Renderer renderer in renderers)
            {
                renderer.enabled = false;
            }

            yield break;
        } 

        public void OnDestroy()
        {
            _materials.Clear();
            _materials = null;
        }
    }
}
