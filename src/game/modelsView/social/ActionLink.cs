/*
 * Holds a link's display text and href, each empty when its key is absent; SocialAttachment builds
 * one for every element of its "links" and "fb_links" arrays.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.social
{
    public class ActionLink : ModelView
    {
        public string Text { get; private set; }
        public string Href { get; private set; }

        public ActionLink(RawNode node) : base(node)
        {
            Text = node.GetString("text", string.Empty);
            Href = node.GetString("href", string.Empty);
        }
    }
}
