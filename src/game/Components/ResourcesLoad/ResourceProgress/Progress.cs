/*
 * Progress bar widget that draws Amount out of Maximum as a sprite fill and can write the amount
 * into a label. Init must run first, because it stores the StateManager that ChangeForeground
 * needs to look up the foreground sprite. Init also sizes the bar, turns it to the given direction
 * and draws the starting amount. Subclasses change how it is drawn by overriding SetProgress and
 * SetText.
 */
using Assets.AssetLib;
using Assets.game.modelsView.content;
using Assets.game.stateManager;
using Assets.game.views.Widgets;
using UnityEngine;

namespace Assets.game.Components.ResourcesLoad.ResourceProgress
{
    public class Progress: MonoBehaviour, IProgress
    {
        protected ProgressForegroundType Type;
        protected ProgressDirection Direction = ProgressDirection.Left;
        protected readonly int OffsetY = 20;
        protected UILabel AmountLabel;
        protected int Maximum;
        protected int Amount;

        public UISprite ProgressBar;
        public UISprite Background;
        public UISpriteProgress SpriteProgress;
        protected StateManager StateManager;

        public void Init(StateManager stateManager, ProgressForegroundType type, ProgressDirection direction, int amount, int maximum, int length = 270, UILabel amountLabel = null, int additionalDepth = 0, int additionalSortOrder = 0)
        {
            StateManager = stateManager;
            Type = type;
            Direction = direction;
            AmountLabel = amountLabel;
            Amount = amount;
            Maximum = maximum;

            ChangeForeground(Type);
            ProgressBar.width = length;
            Background.width = length + 2;
            SpriteProgress.Length = length;
            // The number behind Direction multiplies both the x offset and the x scale, so a
            // negative value mirrors the fill and starts it from the opposite half-width.
            SpriteProgress.transform.localPosition = new Vector3(-(int)Direction * ProgressBar.width/2, 1, 1);
            SpriteProgress.transform.localScale = new Vector3((int)Direction, 1, 1);
            SetProgress(amount);
        }

        public void ChangeForeground(ProgressForegroundType type)
        {
            // The key is built from the enum member's name, so Orange gives
            // progress_bar_foreground_Orange.
            ContentView contentView = StateManager.Views.ContentsView["progress_bar_foreground_" + type];
            UIAtlas atlas = StateManager.Display.LoadAtlas(contentView);
            ProgressBar.atlas = atlas;
            ProgressBar.spriteName = contentView.Sprite;
        }

        public void UpdateProgress(int amount)
        {
            SetProgress(amount);
        }
        
        public void SetMaximum(int maximum)
        {
            Maximum = maximum;
            // Redraws the stored Amount against the new maximum and leaves the label as it is. A
            // Maximum of zero gives a fraction that is not finite rather than an exception.
            SpriteProgress.Progress = ((float)Amount/Maximum);
        }

        /// <summary>
        /// Virtual so that subclasses such as ProgressInverse can change the amount before it is
        /// stored and drawn.
        /// </summary>
        protected virtual void SetProgress(int amount)
        {
            Amount = amount;
            SpriteProgress.Progress = ((float)Amount/Maximum);
            SetText(Amount);
        }

        protected virtual void SetText(int amount)
        {
            // Bars made without a label only draw the fill.
            if (AmountLabel == null)
                return;
            AmountLabel.text = GameHelper.GetDigitString(amount);
        }
    }
}
