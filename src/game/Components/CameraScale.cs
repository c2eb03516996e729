/*
 * Adds pinch-to-zoom to a set of orthographic cameras, but only on the listed platforms. While two
 * fingers touch the screen, the change in distance between them raises or lowers the shared
 * orthographic size within 0.4 to 1, and the NGUI Bounds widget and draggable camera are resized
 * to match. After release, a size below 0.5 eases back toward 0.5. Last frame's finger positions
 * are kept in fields between Update calls.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.game.Components
{
    public class CameraScale : MonoBehaviour
    {
        public List<Camera> Cameras;
        public UIRoot UiRoot;
        public UIWidget Bounds;
        public UIDraggableCamera DraggableCamera;
        public List<RuntimePlatform> Platforms = new List<RuntimePlatform>();

        /// <summary>
        /// Zero means not yet captured; the Bounds size seen at the first pinch becomes the base
        /// for every later resize.
        /// </summary>
        private Vector2 _boundsBufferSize = Vector2.zero;
        private Vector2 _curDist;
        private Vector2 _prevDist;
        private Vector2 _currentDragAmount;
        private Vector2 _prevFirstFingerPos;
        private Vector2 _prevSecFingerPos;
        private float _touchDelta;
        private float _currentScale;
        private float _scaleSpeedModifier;
        private int _prevTouchCount;
        private int _differentInSize;
        private Vector2 _boundsScaleSize;
        
       
        void Awake()
        {
            _currentScale = 1;
            _scaleSpeedModifier = 0.05f;
            foreach (var camera in Cameras)
            {
                camera.orthographicSize = _currentScale;
            }
        }

        void Start()
        {
            enabled = true;
        }

        void Update()
        {
            if (!Platforms.Contains(Application.platform)) return;
            if (Input.touchCount == 2)
            {
                if (_boundsBufferSize == Vector2.zero)
                {
                    _boundsBufferSize = Bounds.localSize;
                }
                // Resetting the previous positions when a pinch begins makes that frame's delta
                // zero, so the scale does not jump.
                if (Input.GetTouch(0).phase == TouchPhase.Began || Input.GetTouch(1).phase == TouchPhase.Began || _prevTouchCount != 2)
                {
                    _prevSecFingerPos = Input.GetTouch(1).position;
                    _prevFirstFingerPos = Input.GetTouch(0).position;
                }
                _curDist = Input.GetTouch(0).position - Input.GetTouch(1).position;
                _prevDist = _prevFirstFingerPos - _prevSecFingerPos;
                _touchDelta = _curDist.magnitude - _prevDist.magnitude;
                if (_touchDelta > 0 || _touchDelta < 0)
                {
                    // Spreading the fingers lowers the size, which zooms in: a 100-pixel spread in
                    // one frame at 60 fps changes the size by about -100 × 0.0167 × 0.05 ≈ -0.083.
                    _currentScale += -_touchDelta * Time.deltaTime * _scaleSpeedModifier;

                    if (_currentScale < 0.4f)
                    {
                        _currentScale = 0.4f;
                    }
                    else if (_currentScale > 1f)
                    {
                        _currentScale = 1f;
                    }

                    foreach (var camera in Cameras)
                    {
                        camera.orthographicSize = _currentScale;
                    }
                    UpdateBounds();
                }
               
                _currentDragAmount -= ((_prevFirstFingerPos + _prevSecFingerPos) - (Input.GetTouch(0).position + Input.GetTouch(1).position)) * 0.75f;
                _prevFirstFingerPos = Input.GetTouch(0).position;
                _prevSecFingerPos = Input.GetTouch(1).position;
                _prevTouchCount = 2;
            }
            else
            {
                _prevTouchCount = 0;
                if (_currentScale < 0.5f)
                {
                    // The step is proportional to the remaining gap: at 0.3 the size rises by 0.4
                    // × deltaTime, so it closes in on 0.5 more and more slowly.
                    var diff  = (0.5f - _currentScale) * 2;
                    Debug.Log("else " + _currentScale);
                    _currentScale += diff * Time.deltaTime;

                    foreach (var camera in Cameras)
                    {
                        camera.orthographicSize = _currentScale;
                    }
                    UpdateBounds();
                }
            }


        }

        private void UpdateBounds()
        {
            // Compares how much wider than tall the captured bounds are against the same measure
            // for UIRoot's manual size; a positive excess goes on x, otherwise it goes on y.
            _differentInSize = (int)(_boundsBufferSize.x - _boundsBufferSize.y) - (UiRoot.manualWidth - UiRoot.manualHeight);
            if (_differentInSize > 0)
            {
                _boundsScaleSize = new Vector2(_differentInSize,0);
            }
            else
            {
                _boundsScaleSize = new Vector2(0, _differentInSize);
            }

            // Removes the excess in proportion to how far the scale is below 1. Bounds of
            // 2000x1000 with a root of 1280x720 give an excess of 440 on x, so at scale 0.5 the
            // width becomes 2000 − 220 = 1780.
            var newBoundSize = _boundsBufferSize - (_boundsScaleSize - _boundsScaleSize * _currentScale);
            Bounds.width = (int)newBoundSize.x;
            Bounds.height = (int)newBoundSize.y;

            if (DraggableCamera != null)
            {
                DraggableCamera.scale = new Vector2 (_currentScale,_currentScale);
                DraggableCamera.ConstrainToBounds(true);
            }
         
        }

        /// <summary>
        /// Only the cameras are reset here; _currentScale and Bounds keep their current values.
        /// </summary>
        public void ResetScale()
        {
            foreach (var camera in Cameras)
            {
                camera.orthographicSize = 1;
            }
        }
    }
    
}
