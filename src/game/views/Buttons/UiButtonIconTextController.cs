/*
 * Extends the text button. When the placer names an icon, InnerInit looks it up in the content
 * views and loads its atlas and sprite into IconSprite. If TextLabel's parent has a UITable, the
 * table is repositioned on every label change so the layout follows the text. OnDestroy removes
 * that handler.
 */
namespace Assets.game.views.Buttons
{
    using Assets.game.modelsView.content;
    using UnityEngine;

    public class UiButtonIconTextController : UiButtonTextController
    {
        public UISprite IconSprite;
        public UILabel MiddleTextLabel;

        private UITable _textLabelParentTable;

        protected override void InnerInit()
        {
            base.InnerInit();

            if (this.Placer != null && string.IsNullOrEmpty(this.Placer.IconName) == false)
            {
                ContentView contentView = this.StateManager.Views.ContentsView[this.Placer.IconName];
                this.IconSprite.atlas = this.StateManager.Display.LoadAtlas(contentView);
                this.IconSprite.spriteName = contentView.Sprite;
            }

            // Reads TextLabel's parent without checking it, so TextLabel must have a parent
            // transform.
            this._textLabelParentTable = this.TextLabel.transform.parent.GetComponent<UITable>();

            if (this._textLabelParentTable != null)
            {
                this.TextLabel.onChange += this.OnChange;
            }
        }

        private void OnChange()
        {
            if (this._textLabelParentTable != null)
            {
                this._textLabelParentTable.Reposition();
            }
        }

        private void OnDestroy()
        {
            if (this.TextLabel.onChange != null)
            {
                this.TextLabel.onChange -= this.OnChange;
            }
        }

        public override void ChangeState(ButtonColor color)
        {
            // The base call sets TextLabel.effectColor first, so MiddleTextLabel copies the new
            // outline colour. For colours without a case in the base switch, it copies the
            // unchanged colour.
            base.ChangeState(color);

            if (this.MiddleTextLabel != null)
            {
                this.MiddleTextLabel.effectColor = this.TextLabel.effectColor;
            }
        }
    }
}
