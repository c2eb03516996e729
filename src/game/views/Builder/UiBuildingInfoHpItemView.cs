
/*
 * Draws a health bar from repeated sprite widths: each hit point is as wide as the current-HP
 * sprite's atlas frame, so the back, current and added bars scale with the max, current, and
 * current plus added values, with labels for current and added.
 */
namespace Assets.game.views.Builder
{
    public class UiBuildingInfoHpItemView : UiBuildingInfoItemView
    {
        public UISprite HpBackSprite;
        public UISprite HpCurrentSprite;
        public UISprite HpAddedSprite;

        public void SetHpAmount(int maxHp, int currentHp, int addedHp)
        {
            AmountLabel.text = currentHp.ToString();
            int pixelPerHp = HpCurrentSprite.GetAtlasSprite().width;
            HpBackSprite.width = pixelPerHp * maxHp;
            HpCurrentSprite.width = pixelPerHp * currentHp;
            // With 10 px per point, max 20, current 12 and added 3, the widths are 200, 120 and
            // 150 and the label reads " +3". With no added points, the extra bar and its label are
            // disabled.
            if (addedHp > 0)
            {
                HpAddedSprite.width = pixelPerHp*(addedHp + currentHp);
                AmountAddLabel.text = " +" + addedHp;
            }
            else
            {
                HpAddedSprite.enabled = false;
                AmountAddLabel.enabled = false;
            }
        }
    }
}
