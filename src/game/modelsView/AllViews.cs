/*
 * Builds every view catalogue of the game at construction time, each from a named repository node.
 * The user goes to the views that take one, and the game config supplies the transactions node
 * key. Each view stays reachable through a read-only property. Only a few are also registered in
 * the inherited Children dictionary, which is what the IChildren lookup by key uses.
 */
using Assets.game.bundles.repositories;
using Assets.game.config;
using Assets.game.modelsView.advices;
using Assets.game.modelsView.balloon_view;
using Assets.game.modelsView.bad_languages;
using Assets.game.modelsView.battle_actions;
using Assets.game.modelsView.characters;
using Assets.game.modelsView.citizens;
using Assets.game.modelsView.comix;
using Assets.game.modelsView.common_settings;
using Assets.game.modelsView.content;
using Assets.game.modelsView.conversations;
using Assets.game.modelsView.dailyBonus;
using Assets.game.modelsView.heroes;
using Assets.game.modelsView.map;
using Assets.game.modelsView.match3;
using Assets.game.modelsView.phrases;
using Assets.game.modelsView.pve_maps;
using Assets.game.modelsView.pve_maps.zones.battles.complexity;
using Assets.game.modelsView.quests;
using Assets.game.modelsView.resources;
using Assets.game.modelsView.social;
using Assets.game.modelsView.tips;
using Assets.game.modelsView.tutorials;
using Assets.game.modelsView.ui_scenarios;
using Assets.game.transactions;
using assets.framework.models.users;

namespace Assets.game.modelsView {
    /// <summary>
    /// All properties are set once in the constructor; their setters are private.
    /// </summary>
    public class AllViews : ViewsContainer {
        //contents
        public ContentsView ContentsView { get; private set; }
        /// <summary>
        /// Uses the same ContentsView type as ContentsView but is built from the "animation_view"
        /// node.
        /// </summary>
        public ContentsView AnimationView { get; private set; }
        public AdvicesView AdvicesView { get; private set; }
        public CitizensView CitizensView { get; private set; }
        public CharactersView CharactersView { get; private set; }
        public BattleActionsView BattleActionsView { get; private set; }
        public AudiosView AudioView { get; private set; }
        public SoundsAtmosphereView SoundAtmosphereView { get; private set; }
        public BackgroundsView BackgroundsView { get; private set; }
        //heroes
        public HeroesView HeroesView { get; private set; }
        //map
        public BuilderMapsView BuilderMapsView { get; private set; }
        //resources
        public ResourcesView LimitedResourcesView { get; private set; }
        /// <summary>
        /// These resource properties all share the ResourcesView type and differ only by the node
        /// each is built from.
        /// </summary>
        public ResourcesView StaticResourcesView { get; private set; }
        public ResourcesView RenewableResourcesView { get; private set; }
        public ResourcesView TimeResourcesView { get; private set; }
        public ResourcesView ExperiencesView { get; private set; }
        //pve_maps
        public PveMapsView PveMapsView { get; private set; }
        /// <summary>
        /// Achievements are held in a QuestsView built from the "achievements_view" node.
        /// </summary>
        public QuestsView AchievementsView { get; private set; }
        public BattleComplexitiesView BattleComplexitiesView { get; private set; }
        public PhrasesView PhrasesView { get; private set; }
        /// <summary>
        /// TransactionsView, ShopActionsView and ConvertersView share one type and are each built
        /// with the user from different nodes.
        /// </summary>
        public TransactionsView TransactionsView { get; private set; }
        public TransactionsView ShopActionsView { get; private set; }
        public SocialAttachments SocialAttachments { get; private set; }        
        public ConversationsView ConversationsView { get; private set; }
        
        public UiScenariosView UiScenariosView { get; private set; }
        public TutorialsView TutorialsView { get; private set; }
        public MiniTutorialsView MiniTutorialsView { get; private set; }
        public Match3View Match3View { get; private set; }

        public TipsListView TipsListView { get; private set; }
        public TransactionsView ConvertersView { get; private set; }
        public ChestsView ChestsView { get; private set; }
        public BalloonsView BalloonsView { get; private set; }

        public BadLanguageView BadLanguages { get; private set; }

        public DailyBonusesView DailyBonusesView { get; private set; }
        public MapFlotsamsView MapFlotsamsView { get; private set; }
        public MapBuildingsView MapBuildingsView { get; private set; }
        public ComixesView ComixesView { get; private set; }
        public CommonSettings CommonSettings { get; private set; }
        
        /// <summary>
        /// This node is kept raw and is not wrapped in a view class.
        /// </summary>
        public assets.framework.core.repositories.RawNode PvpMapsViewRawNode { get; private set; }

        /// <summary>
        /// Each repositories.Get key names the node behind one property. No view here reads
        /// another, so the order of the assignments has no effect.
        /// </summary>
        public AllViews(Repositories repositories, IGameConfig config, IUser user) {
            //contents
            ContentsView = new ContentsView(repositories.Get("content_view"));
            // Same class as the line above, fed from a different repository node.
            AnimationView = new ContentsView(repositories.Get("animation_view"));
            AdvicesView = new AdvicesView(repositories.Get("advices_view"));
            CitizensView = new CitizensView(repositories.Get("citizens_view"));
            CharactersView = new CharactersView(repositories.Get("characters_view"));
            BattleActionsView = new BattleActionsView(repositories.Get("battle_actions_view"));
            AudioView = new AudiosView(repositories.Get("audio_view"));
            BackgroundsView = new BackgroundsView(repositories.Get("background_view"));
            SoundAtmosphereView = new SoundsAtmosphereView(repositories.Get("sound_atmosphere_view"));
            //heroes
            HeroesView = new HeroesView(repositories.Get("heroes_view"));
            //map
            BuilderMapsView = new BuilderMapsView(repositories.Get("builder_maps_view"));
            //resources
            LimitedResourcesView = new ResourcesView(repositories.Get("limited_resources_view"));
            // Assigned in a different order from the property declarations, which is harmless
            // because these are independent.
            StaticResourcesView = new ResourcesView(repositories.Get("static_resources_view"));
            ExperiencesView = new ResourcesView(repositories.Get("experiences_view"));
            RenewableResourcesView = new ResourcesView(repositories.Get("renewable_resources_view"));
            TimeResourcesView = new ResourcesView(repositories.Get("time_resources_view"));
            //pve_maps
            PveMapsView = new PveMapsView(repositories.Get("pve_maps_view"), user);
            AchievementsView = new QuestsView(repositories.Get("achievements_view"));
            BattleComplexitiesView = new BattleComplexitiesView(repositories.Get("complexity_view"));
            PhrasesView = new PhrasesView(repositories.Get("phrases_view"));
            // Unlike the others, this node key comes from config.TransactionsViewReference, so the
            // config decides which transactions node is used.
            TransactionsView = new TransactionsView(repositories.Get(config.TransactionsViewReference), user);
            ShopActionsView = new TransactionsView(repositories.Get("shop_actions_view"), user);
            SocialAttachments = new SocialAttachments(repositories.Get("social_attachments_view"));
            ConversationsView = new ConversationsView(repositories.Get("conversations_view"), user);

            UiScenariosView = new UiScenariosView(repositories.Get("ui_scenarios_view"));
            TutorialsView = new TutorialsView(repositories.Get("tutorials_view"));
            MiniTutorialsView = new MiniTutorialsView(repositories.Get("mini_tutorials_view"));
            // Match3View takes two nodes, its own "match3_view" node and the "match3" node.
            Match3View = new Match3View(repositories.Get("match3_view"), repositories.Get("match3"));
            TipsListView = new TipsListView(repositories.Get("tips_list_view"));
            ConvertersView = new TransactionsView(repositories.Get("converters_view"), user);
            ChestsView = new ChestsView(repositories.Get("chests_view"), user);
            BalloonsView = new BalloonsView(repositories.Get("balloons_view"), user);

            BadLanguages = new BadLanguageView(repositories.Get("bad_languages_view"), user);
            
            DailyBonusesView = new DailyBonusesView(repositories.Get("daily_bonus_view"), user);

            MapFlotsamsView = new MapFlotsamsView(repositories.Get("map_flotsam_view"), user);
            MapBuildingsView = new MapBuildingsView(repositories.Get("map_buildings_view"), user);
            ComixesView = new ComixesView(repositories.Get("comix_view"), user);

            CommonSettings = new CommonSettings(repositories.Get("common_settings"), user);
            
            // Stored as the raw node for callers to read directly.
            PvpMapsViewRawNode = repositories.Get("pvp_maps_view");
            
            // Only these seven views go into Children, under keys that drop the "_view" suffix.
            // Other views are reachable only through their properties, and GetChild throws on any
            // other key. Adding a key that is already present throws, since Children is a
            // SortedDictionary.
            Children.Add("content", ContentsView);
            Children.Add("heroes", HeroesView);
            Children.Add("map", BuilderMapsView);
            Children.Add("limited_resources", LimitedResourcesView);
            Children.Add("static_resources", StaticResourcesView);
            Children.Add("renewable_resources", RenewableResourcesView);
            Children.Add("time_resources", TimeResourcesView);
        }
    }
}
