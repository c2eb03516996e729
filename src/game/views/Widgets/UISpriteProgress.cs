/*
 * Turns an NGUI sprite into a progress bar that runs horizontally, vertically or radially, and
 * works in edit mode as well. Update initialises once a sprite is assigned, rebuilds the layout
 * when Length, direction or Thickness change, and resizes the sprite when Progress changes. While
 * the progress length is no larger than the atlas sprite's own size, the bar uses a filled sprite
 * so it can shrink below its slice borders. Past that size it switches to a sliced sprite
 * stretched to the progress length.
 */
using System;
using UnityEngine;

namespace Assets.game.views.Widgets
{
    [ExecuteInEditMode]
    public class UISpriteProgress : MonoBehaviour
    {

        public UISprite TargetSprite;
        public int Length = 100;
        /// <summary>
        /// The attribute limits only the inspector; Update also clamps values set from code.
        /// </summary>
        [Range(0,1)]
        public float Progress = 1;
        public Direction ProgressDirection;
        /// <summary>
        /// Lowest fill amount used in filled mode, so even zero progress shows this much.
        /// </summary>
        public float MinFilled;
        public int Thickness;

        private bool _inited;

        private float _oldProgress = 1;
        private int _oldLength = 100;
        private Direction _oldProgressDirection;
        private int _oldThickness;

        private int _minLength;

        private Vector3 _defaultPosition;

        public int ProgressPersent
        {
            // Truncates, so a Progress of 0.999 reads as 99.
            get { return (int)(Progress*100); }
            set { Progress = value/100.0f; }
        }

        void InnerInit()
        {
            _inited = true;
            // Overwrites Thickness with the sprite's size across the bar: its height for
            // horizontal, its width otherwise.
            Thickness = ProgressDirection == Direction.Horizontal ? TargetSprite.height : TargetSprite.width;
            UpdateParams();
        }

        void UpdateParams()
        {
            _oldLength = Length;
            _oldProgressDirection = ProgressDirection;
            _oldThickness = Thickness;
            UISpriteData spriteData = TargetSprite.GetAtlasSprite();
            // The position is saved before the pivot changes and written back afterwards, so the
            // sprite keeps its local position.
            _defaultPosition = TargetSprite.transform.localPosition;

            if (ProgressDirection == Direction.Horizontal)
            {
                _minLength = spriteData.width;
                TargetSprite.pivot = UIWidget.Pivot.Left;
                TargetSprite.height = Thickness;
            } 
            else if (ProgressDirection == Direction.Vertical)
            {
                _minLength = spriteData.height;
                TargetSprite.pivot = UIWidget.Pivot.Bottom;
                TargetSprite.width = Thickness;
            } 
            else if (ProgressDirection == Direction.Radial360)
            {
                // The radial threshold equals Length, and size never exceeds Length once Progress
                // is clamped, so a radial bar always stays filled.
                _minLength = Length;
                TargetSprite.pivot = UIWidget.Pivot.Center;
                TargetSprite.width = Thickness;
                TargetSprite.height = _minLength;
            }
            TargetSprite.transform.localPosition = _defaultPosition;
            UpdateProgress();
        }

        public int GetProgressPosition(float progress)
        {
            // Truncates toward zero: Length 100 and progress 0.456 give 45.
            return (int) (Length*progress);
        }

        void UpdateProgress()
        {
            int size = GetProgressPosition(Progress);
            
            // Example: atlas width 40, Length 300, MinFilled 0.2. Progress 0.1 gives size 30,
            // which is filled at width 40 with fillAmount 0.8*0.75+0.2 = 0.8. Progress 0.5 gives
            // 150, which is sliced at width 150.
            if (size <= _minLength)
            {
                TargetSprite.type = UIBasicSprite.Type.Filled;
                TargetSprite.fillDirection = ProgressDirection == Direction.Horizontal ? UIBasicSprite.FillDirection.Horizontal : ProgressDirection == Direction.Vertical ? UIBasicSprite.FillDirection.Vertical : UIBasicSprite.FillDirection.Radial360;
                TargetSprite.fillAmount = (1 - MinFilled) * (Mathf.Clamp01((float)size / _minLength)) + MinFilled;
                if (ProgressDirection == Direction.Horizontal)
                {
                    TargetSprite.width = _minLength;
                } else
                {
                    TargetSprite.height = _minLength;
                }
            }
            else if (ProgressDirection != Direction.Radial360)
            {
                TargetSprite.type = UIBasicSprite.Type.Sliced;
                if (ProgressDirection == Direction.Horizontal)
                {
                    TargetSprite.width = size;
                }
                else
                {
                    TargetSprite.height = size;
                }
            }
        }

        void Update()
        {
            if (TargetSprite == null)
            {
                // Clearing the flag makes a newly assigned sprite go through full initialisation
                // again.
                _inited = false;
                return;
            } 
            if (!_inited)
            {
                InnerInit();
            } else
            {
                // _oldProgress starts at 1, but the first run already applies progress through
                // InnerInit, so only later changes pass through here.
                if (_oldProgress != Progress)
                {
                    Progress = Mathf.Clamp01(Progress);
                    _oldProgress = Progress;
                    UpdateProgress();
                }
                if (_oldLength != Length || _oldProgressDirection != ProgressDirection || _oldThickness != Thickness)
                {
                    UpdateParams();
                }
            }
        }

        public enum Direction
        {
            Horizontal,
            Vertical,
            Radial360
        }
    }
}
