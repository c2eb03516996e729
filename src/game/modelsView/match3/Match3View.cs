/*
 * Builds the match3 view configuration from two parallel config trees. The node argument supplies
 * presentation data for every section. The match3Node argument supplies gameplay data, and only
 * the elements and boosters sub-views receive it, because their entries combine both trees. Each
 * section is read by its own key and stored in a property that cannot be reassigned after the
 * constructor runs.
 */
using System.Collections.Generic;

namespace Assets.game.modelsView.match3
{
    using Assets.game.modelsView.match3.announcer;
    using Assets.game.modelsView.match3.boosters_match3;
    using Assets.game.modelsView.match3.effects;
    using Assets.game.modelsView.match3.elements;
    using Assets.game.modelsView.match3.tasks;
    using Assets.game.modelsView.match3.interactions;
    using assets.framework.core.repositories;

    public class Match3View : ModelView
    {
        public Match3View(RawNode node, RawNode match3Node) : base(node)
        {
            // Elements and boosters get the same-named section of match3Node, so each entry can
            // later be paired with its gameplay data by key.
            ElementsView = new ElementsMatch3View(node.GetNode("elements", '/'), match3Node.GetNode("elements", '/'));
            EffectsView = new EffectsView(node.GetNode("effects", '/'));
            InteractionsView = new InteractionsView(node.GetNode("interactions", '/'));
            BoosterMatch3View = new BoostersMatch3View(node.GetNode("boosters", '/'), match3Node.GetNode("boosters", '/'));
            BoosterColorView = new BoosterColorsView(node.GetNode("booster_colors", '/'));
            AnnouncersView = new AnnouncersView(node.GetNode("announcers", '/'));

            // The global ban strings are copied into a new list owned by this view.
            GlobalBan = new List<string>(node.GetStringArray("global_ban"));
            TasksView = new TasksMatch3View(node.GetNode("tasks", '/'));
        }

        public ElementsMatch3View ElementsView { get; private set; }

        public EffectsView EffectsView { get; private set; }

        public InteractionsView InteractionsView { get; private set; }

        public BoostersMatch3View BoosterMatch3View { get; private set; }

        public BoosterColorsView BoosterColorView { get; private set; }

        public AnnouncersView AnnouncersView { get; private set; }

        public List<string> GlobalBan { get; private set; }

        public TasksMatch3View TasksView { get; private set; }
    }
}
