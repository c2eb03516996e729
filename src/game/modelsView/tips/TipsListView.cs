/*
 * Copies the "pvp_loose_tips" string array into a new list, kept in a public field that callers
 * can modify or replace.
 */
using assets.framework.core.repositories;
using System.Collections.Generic;

namespace Assets.game.modelsView.tips
{
    public class TipsListView : ModelView
    {

        public List<string> PvpTipsList;

        public TipsListView(RawNode dictionaryRawNode)
            : base(dictionaryRawNode)
        {
            PvpTipsList = new List<string>(dictionaryRawNode.GetStringArray("pvp_loose_tips"));
        }
    }
}
