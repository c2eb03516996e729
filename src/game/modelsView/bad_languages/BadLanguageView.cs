/*
 * Holds per-language word lists for English, Russian and French, copied from the "en", "ru" and
 * "fr" string arrays. It also holds a requirement built through FactoryManager from the
 * "requirement_enabled" sub-node with the user. The lists are public mutable fields, unlike the
 * read-only requirement property.
 */
using System.Collections.Generic;
using assets.framework.core.factories;
using assets.framework.core.repositories;
using assets.framework.models.requirement;
using assets.framework.models.users;
using UniLinq;

namespace Assets.game.modelsView.bad_languages {
    public class BadLanguageView : ModelView {
        public IRequirement RequirementEnabled { get; private set; }
        public List<string> English;
        public List<string> French;
        public List<string> Russian;


        public BadLanguageView(RawNode node, IUser user) : base(node, user) {
            English = node.GetStringArray("en").ToList();
            Russian = node.GetStringArray("ru").ToList();
            French = node.GetStringArray("fr").ToList();
            // '/' is passed to GetNode as the path separator.
            RequirementEnabled=FactoryManager.Instance.Build<Requirement>(node.GetNode("requirement_enabled",'/'),user);
        }
    }
}
