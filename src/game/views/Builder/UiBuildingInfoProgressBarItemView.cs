/*
 * Shows a progress bar by moving two panel rects across a fixed back frame. Awake clears both
 * amount labels. SetBarAmount turns current, and current plus added, into fractions of max and
 * passes the matching x offsets to the current and added panels, using the frame's width and
 * height for both.
 */
using UnityEngine;

namespace Assets.game.views.Builder
{
    public class UiBuildingInfoProgressBarItemView : UiBuildingInfoItemView
    {
        public UISprite HpBackSprite;
        public UISprite HpCurrentSprite;
        public UISprite HpAddedSprite;

        public UIPanel CurrentSpritePanel;
        public UIPanel AddedSpritePanel;
		
        /// <summary>
        /// Offset in pixels kept at the start of the bar, so an empty value sits 10 px in from the
        /// frame's left edge.
        /// </summary>
        private int _pixelOffset = 10;

        void Awake()
        {
            AmountLabel.text = string.Empty;
            AmountAddLabel.text = string.Empty;
        }

        public void SetBarAmount(int max, int current, int added = 0)
        {
            var frameWidth = HpBackSprite.width;
            var frameHeight = HpBackSprite.height;

            // max must be non-zero; float division by zero yields infinity or NaN offsets instead
            // of throwing.
            var addedPercentage = ((float) (current + added)/max);
            var currentPercentage = ((float) current/max);
            // With frame width 200 and 50 of 100: -100 + 190 * 0.5 + 10 = 5. An empty bar gives
            // -90 and a full one gives 100.
            CurrentSpritePanel.SetRect(-frameWidth/2f + (frameWidth - _pixelOffset)*currentPercentage + _pixelOffset, 0,
                frameWidth, frameHeight);
            AddedSpritePanel.SetRect(-frameWidth/2f + (frameWidth - _pixelOffset)*addedPercentage + _pixelOffset, 0,
                frameWidth, frameHeight);
        }
        


    }
}
