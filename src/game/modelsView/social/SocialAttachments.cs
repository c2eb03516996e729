/*
 * Typed collection of SocialAttachment; all construction from the dictionary node is left to the
 * ModelsViews base.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.social
{
    public class SocialAttachments : ModelsViews<SocialAttachment>
    {
        public SocialAttachments(RawNode dictionaryRawNode) : base(dictionaryRawNode)
        {
        }
    }
}
