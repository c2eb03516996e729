/*
 * Holds a social post's titles, images, a nested FbStory, and two ActionLink lists built from the
 * "links" and "fb_links" arrays. The male and female texts are kept as localization keys and
 * resolved again on every read. TextMale and TextFemale resolve through Localization.Get, while
 * the LocaleBased methods resolve for a locale the caller passes in. After SetTextParams, all four
 * apply string.Format with the stored arguments, so the parameters must be set before the text is
 * read.
 */
using assets.framework.core.repositories;
using System.Collections.Generic;

namespace Assets.game.modelsView.social
{
    public class SocialAttachment : ModelView
    {
        public string TitleMale { get; private set; }
        public string TitleFemale { get; private set; }
        public string TextMale
        {
            get
            {
                // With parameters set, the localized text is treated as a format string: for
                // example, "{0} coins" with parameter 5 reads "5 coins". A placeholder index
                // beyond the number of parameters makes string.Format throw.
                if (_textParams != null)
                    return string.Format(Localization.Get(_textMale, string.Empty), _textParams);
                return Localization.Get(_textMale, string.Empty);
            }
        }
        public string TextFemale
        {
            get
            {
                if (_textParams != null)
                    return string.Format(Localization.Get(_textFemale, string.Empty), _textParams);
                return Localization.Get(_textFemale, string.Empty);
            }
        }
        public string Image { get; private set; }
        public string FbImage { get; private set; }
        public FbStory FbStory { get; private set; }
        public List<ActionLink> Links { get; private set; }
        public List<ActionLink> FbLinks { get; private set; }

        /// <summary>
        /// Shared by all four text readers and replaced by each SetTextParams call.
        /// </summary>
        private object[] _textParams = null;
        private readonly string _textMale;
        private readonly string _textFemale;

        public SocialAttachment(RawNode node) : base(node)
        {
            TitleMale = node.GetString("title_male", string.Empty);
            TitleFemale = node.GetString("title_female", string.Empty);
            _textMale = node.GetString("text_male", string.Empty);
            _textFemale = node.GetString("text_female", string.Empty);
            Image = node.GetString("image", string.Empty);
            FbImage = node.GetString("fb_image", string.Empty);
            FbStory = new FbStory(node.GetNode("fb_story", '/'));
            Links = new List<ActionLink>();
            RawNode linksNode = node.GetNode("links", '/');
            // Each array element is wrapped in a new RawNode so that ActionLink can read it the
            // same way as any other node.
            foreach (var elem in linksNode.Array)
            {
                Links.Add(new ActionLink(new RawNode(elem)));
            }
            FbLinks = new List<ActionLink>();
            RawNode fbLinksNode = node.GetNode("fb_links", '/');
            foreach (var elem in fbLinksNode.Array)
            {
                FbLinks.Add(new ActionLink(new RawNode(elem)));
            }
        }

        /// <summary>
        /// Because of params, calling this with no arguments stores an empty array rather than
        /// null, so later reads still go through string.Format.
        /// </summary>
        public void SetTextParams(params object[] parameters)
        {
            _textParams = parameters;
        }

        /// <summary>
        /// Same rule as TextMale, but the key is resolved for the given locale through
        /// GetWithLocale instead of through Localization.Get.
        /// </summary>
        public string TextMaleLocaleBased(string locale)
        {
            if (_textParams != null)
                return string.Format(Localization.GetWithLocale(_textMale, locale), _textParams);
            return Localization.GetWithLocale(_textMale, locale);
        }

        public string TextFemaleLocaleBased(string locale)
        {
            if (_textParams != null)
                return string.Format(Localization.GetWithLocale(_textFemale, locale), _textParams);
            return Localization.GetWithLocale(_textFemale, locale);
        }
    }
}
