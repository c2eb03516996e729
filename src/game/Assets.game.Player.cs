/*
 * Builds the player's model tree. The constructor registers each game subsystem under a string key
 * with AddChild, some as factory lambdas and some as instances built on the spot. Each property
 * reads its subsystem back by the same key through GetChild and casts it. Most children combine
 * the repository entry of that key with the matching section of the player's init node, a fresh
 * event object and the player as owner. A few children wrap another child rather than reading the
 * repository. Three repository nodes and the registration time are kept as plain properties, not
 * as children.
 */
namespace Assets.game
{
    using assets.framework.core.events;
    using assets.framework.core.repositories;
    using Assets.framework.models.actions;
    using Assets.framework.models.balloon;
    using Assets.framework.models.converters;
    using Assets.framework.models.divisions;
    using Assets.framework.models.experiences;
    using Assets.framework.models.friendsEnergy;
    using Assets.framework.models.heroes;
    using Assets.framework.models.incoming.pvp;
    using Assets.framework.models.map;
    using Assets.framework.models.social_connect;
    using Assets.framework.models.presents;
    using Assets.framework.models.pvp_maps;
    using Assets.framework.models.pvp_maps.modelEvent;
    using Assets.framework.models.pve_maps;
    using Assets.framework.models.quests;
    using assets.framework.models.randoms;
    using Assets.framework.models.resources.expiringResources;
    using assets.framework.models.resources.limitedResources;
    using assets.framework.models.resources.renewableResources;
    using assets.framework.models.resources.resources;
    using assets.framework.models.resources.staticResources;
    using Assets.framework.models.resources.timeResources;
    using Assets.framework.models.transactions;
    using Assets.framework.models.settings;
    using Assets.framework.models.versions;
    using Assets.game.bundles.repositories;

    using global::game.assets.framework.models.limitedResources;

    using Config = Assets.game.config;

    public class Player : users.User
    {
        /// <summary>
        /// Each getter casts the GetChild result to a fixed type, so the key string here must match
        /// the one used in the constructor. A child of another type under that key makes the cast
        /// throw.
        /// </summary>
        public BuilderMaps BuilderMaps
        {
            get
            {
                return (BuilderMaps)this.GetChild("builder_maps");
            }
        }

        public Randoms Randoms
        {
            get
            {
                return (Randoms)this.GetChild("randoms");
            }
        }

        public StaticResources StaticResources
        {
            get
            {
                return (StaticResources)this.GetChild("static_resources");
            }
        }

        public ExpiringResources ExpiringResources
        {
            get
            {
                return (ExpiringResources)this.GetChild("expiring_resources");
            }
        }

        public Experiences Experiences
        {
            get
            {
                return (Experiences)this.GetChild("experiences");
            }
        }

        public RenewableResources RenewableResources
        {
            get
            {
                return (RenewableResources)this.GetChild("renewable_resources");
            }
        }

        public LimitedResources LimitedResources
        {
            get
            {
                return (LimitedResources)this.GetChild("limited_resources");
            }
        }

        public PveMaps PveMaps
        {
            get
            {
                return (PveMaps)this.GetChild("pve_maps");
            }
        }

        public Actions Actions
        {
            get
            {
                return (Actions)this.GetChild("actions");
            }
        }

        /// <summary>
        /// Uses the same Actions type as Actions but under its own key, with its own repository
        /// entry and init section.
        /// </summary>
        public Actions DailyBonus
        {
            get
            {
                return (Actions)this.GetChild("daily_bonus");
            }
        }

        /// <summary>
        /// Achievements, Tutorials and MiniTutorials all use the Quests type, each with its own
        /// key, repository entry and init section.
        /// </summary>
        public Quests Achievements
        {
            get
            {
                return (Quests)this.GetChild("achievements");
            }
        }

        /// <summary>
        /// The real battle and the fake battle below are both built from pvp map entry "0". They
        /// differ in the random source they are given.
        /// </summary>
        public PvpBattle CurrentPvP
        {
            get
            {
                return (PvpBattle)this.GetChild("current_pvp");
            }
        }

        public FakePvpBattle FakePvP
        {
            get
            {
                return (FakePvpBattle)this.GetChild("fake_pvp");
            }
        }

        public TimeResources TimeResources
        {
            get
            {
                return (TimeResources)this.GetChild("time_resources");
            }
        }

        public IncomingPvp IncomingPvp
        {
            get
            {
                return (IncomingPvp)this.GetChild("pvp_incoming");
            }
        }

        public SocialConnect SocialConnect
        {
            get
            {
                return (SocialConnect)this.GetChild("social");
            }
        }

        public Presents Presents
        {
            get
            {
                return (Presents)this.GetChild("presents");
            }
        }

        public PresentsEnergy PresentsEnergy
        {
            get
            {
                return (PresentsEnergy)this.GetChild("presents_energy");
            }
        }

        public Transactions Transactions
        {
            get
            {
                return (Transactions)this.GetChild("transactions");
            }
        }

        /// <summary>
        /// UnusedTransactions and UsedTransactions each wrap the Transactions child and their own
        /// init section.
        /// </summary>
        public UnusedTransactions UnusedTransactions
        {
            get
            {
                return (UnusedTransactions)this.GetChild("unused_transactions");
            }
        }

        public UsedTransactions UsedTransactions
        {
            get
            {
                return (UsedTransactions)this.GetChild("used_transactions");
            }
        }

        /// <summary>
        /// This is the raw "scores" repository node, set once in the constructor, not a registered
        /// child.
        /// </summary>
        public RawNode Scores
        {
            get;
            private set;
        }

        public Quests Tutorials
        {
            get
            {
                return (Quests)this.GetChild("tutorials");
            }
        }

        public Quests MiniTutorials
        {
            get
            {
                return (Quests)this.GetChild("mini_tutorials");
            }
        }

        public Balloons Balloons
        {
            get
            {
                return (Balloons)this.GetChild("balloons");
            }
        }

        /// <summary>
        /// This is the raw "match3" repository node. Unlike the other plain nodes, it has a public
        /// setter, so other code can replace it.
        /// </summary>
        public RawNode Match3Repository
        {
            get;
            set;
        }

        public Converters Converters
        {
            get
            {
                return (Converters)this.GetChild("converters");
            }
        }

        public Divisions Divisions
        {
            get
            {
                return (Divisions)this.GetChild("divisions");
            }
        }

        public CurrentDivision CurrentDivision
        {
            get
            {
                return (CurrentDivision)this.GetChild("current_division");
            }
        }

        public Settings Settings
        {
            get
            {
                return (Settings)this.GetChild("settings");
            }
        }

        public Heroes Heroes
        {
            get
            {
                return (Heroes)this.GetChild("heroes");
            }
        }

        public Versions Versions
        {
            get
            {
                return (Versions)this.GetChild("versions");
            }
        }

        /// <summary>
        /// Read from "register_time" in the init node, and 0 when that key is absent.
        /// </summary>
        public int RegisterTime { get; private set; }

        public RawNode AnalyticsSources { get; private set; }

        /// <summary>
        /// The order of registration matters. Calls that read another child through its property
        /// during construction need that child registered above them. This covers this.Presents,
        /// this.Transactions, this.Divisions, this.Randoms, this.StaticResources and
        /// CurrentDivision.
        /// </summary>
        public Player(string id, Repositories repositories, RawNode initNode, Config.IGameConfig config)
            : base(id, repositories, initNode)
        {
            this.AddChild("builder_maps", () => new Assets.framework.models.map.BuilderMaps("builder_maps", repositories.Get("builder_maps"), initNode.GetNode("builder_maps"), new Assets.framework.models.map.BuilderMapEvent(), this));
            this.AddChild("randoms", () => new assets.framework.models.randoms.Randoms("randoms", repositories.Get("randoms"), initNode.GetNode("randoms"), null, this));
            this.AddChild("static_resources", () => new assets.framework.models.resources.staticResources.StaticResources("static_resources", repositories.Get("static_resources"), initNode.GetNode("static_resources"), new assets.framework.models.resources.resources.ResourceEvent(), this));
            this.AddChild("renewable_resources", () => new assets.framework.models.resources.renewableResources.RenewableResources("renewable_resources", repositories.Get("renewable_resources"), initNode.GetNode("renewable_resources"), new assets.framework.models.resources.resources.ResourceEvent(), this));
            this.AddChild("limited_resources", () => new assets.framework.models.resources.limitedResources.LimitedResources("limited_resources", repositories.Get("limited_resources"), initNode.GetNode("limited_resources"), new LimitedResourceEvent(), this));
            this.AddChild("time_resources", () => new Assets.framework.models.resources.timeResources.TimeResources("time_resources", repositories.Get("time_resources"), initNode.GetNode("time_resources"), new assets.framework.models.resources.resources.ResourceEvent(), this));
            this.AddChild("expiring_resources", () => new Assets.framework.models.resources.expiringResources.ExpiringResources("expiring_resources", repositories.Get("expiring_resources"), initNode.GetNode("expiring_resources"), new ResourceEvent(), this));
            this.AddChild("experiences", () => new Assets.framework.models.experiences.Experiences("experiences", repositories.Get("experiences"), initNode.GetNode("experiences"), new ExperienceEvent(), this));
            // Inside its lambda, PveMaps takes its own stream from Randoms under "pve". Balloons
            // below does the same with "fake_battle".
            this.AddChild("pve_maps", () => new Assets.framework.models.pve_maps.PveMaps("pve_maps", repositories.Get("pve_maps"), initNode.GetNode("pve_maps"), new Assets.framework.models.pve_maps.PveMapEvent(), this, this.Randoms["pve"]), true);
            this.AddChild("actions", () => new Assets.framework.models.actions.Actions("actions", repositories.Get("actions"), initNode.GetNode("actions"), new ActionEvent(), this));
            this.AddChild("daily_bonus", () => new Assets.framework.models.actions.Actions("daily_bonus", repositories.Get("daily_bonus"), initNode.GetNode("daily_bonus"), new ActionEvent(), this));
            this.AddChild("achievements", () => new Assets.framework.models.quests.Quests("achievements", repositories.Get("achievements"), initNode.GetNode("achievements"), new Assets.framework.models.quests.QuestEvent(), this));
            // Reads the "presents_incoming" init section, not "presents". It shares the
            // PresentEvent held by PresentsCollectionProcess instead of getting a fresh event.
            this.AddChild("presents", () => new Assets.framework.models.presents.Presents("presents", repositories.Get("presents"), initNode.GetNode("presents_incoming"), Assets.game.Components.PresentsCollectionProcess.PresentEvent, this));
            // Built only from its init section and the Presents child, with no repository entry.
            this.AddChild("presents_energy", () => new Assets.framework.models.friendsEnergy.PresentsEnergy(initNode.GetNode("presents_energy"), this.Presents));
            // The repository key comes from config.TransactionsReference rather than a fixed
            // string. The versions and analytics entries below work the same way.
            this.AddChild("transactions", () => new Assets.framework.models.transactions.Transactions("transactions", repositories.Get(config.TransactionsReference), initNode.GetNode("transactions"), new TransactionEvent(), this));
            this.AddChild("unused_transactions", () => new Assets.framework.models.transactions.UnusedTransactions(initNode.GetNode("unused_transactions"), this.Transactions));
            this.AddChild("used_transactions", () => new Assets.framework.models.transactions.UsedTransactions(initNode.GetNode("used_transactions"), this.Transactions));
            // Divisions gets no init section, only repository data.
            this.AddChild("divisions", () => new Assets.framework.models.divisions.Divisions("divisions", repositories.Get("divisions"), new DivisionEvent(), this));
            // This is registered as a ready instance, built from the "division" init section.
            // Building it reads this.Divisions right away, so the line above must come first.
            this.AddChild("current_division", new Assets.framework.models.divisions.CurrentDivision(initNode.GetNode("division"), this.Divisions));

            // The real battle uses entry "0" of both the repository and the init "pvp_maps"
            // section. It also takes the "pvp" random, the "pvp" static resource and the current
            // division, all fetched now. Initialization runs before the battle is registered.
            var currentPvp = new Assets.framework.models.pvp_maps.PvpBattle("current_pvp", repositories.Get("pvp_maps").GetNode("0"), initNode.GetNode("pvp_maps").GetNode("0"), new PvpBattleEvent(), this, this.Randoms["pvp"], this.StaticResources["pvp"], CurrentDivision);
            currentPvp.Initialization();
            this.AddChild("current_pvp", currentPvp);

            // The fake battle gets its own random, named "replay_show". It is defined by the
            // repository's "match3" randoms node with an empty init node, so it does not share the
            // player's pvp random.
            var fakeRandom = new assets.framework.models.randoms.Random("replay_show", repositories.Get("randoms").GetNode("match3"), RawNode.emptyNode, null, null);
            // Same map, init data, resource and division as the real battle. Only the random
            // source differs.
            var fakePvp = new Assets.framework.models.pvp_maps.FakePvpBattle("fake_pvp", repositories.Get("pvp_maps").GetNode("0"), initNode.GetNode("pvp_maps").GetNode("0"), new PvpBattleEvent(), this, fakeRandom, this.StaticResources["pvp"], CurrentDivision);
            fakePvp.Initialization();
            this.AddChild("fake_pvp", fakePvp);
            // The incoming pvp model gets the currentPvp instance directly rather than looking it
            // up by key.
            this.AddChild("pvp_incoming", new Assets.framework.models.incoming.pvp.IncomingPvp(initNode.GetNode("pvp_incoming"), this, currentPvp));

            this.AddChild("social", new Assets.framework.models.social_connect.SocialConnect(initNode.GetNode("social"), new Assets.framework.models.social_connect.SocialConnectEvent(), this));

            this.AddChild("tutorials", () => new Assets.framework.models.quests.Quests("tutorials", repositories.Get("tutorials"), initNode.GetNode("tutorials"), new Assets.framework.models.quests.QuestEvent(), this));
            this.AddChild("mini_tutorials", () => new Assets.framework.models.quests.Quests("mini_tutorials", repositories.Get("mini_tutorials"), initNode.GetNode("mini_tutorials"), new Assets.framework.models.quests.QuestEvent(), this));
            this.AddChild("converters", () => new Assets.framework.models.converters.Converters("converters", repositories.Get("converters"), initNode.GetNode("converters"), new ActionEvent(), this));

            // Settings are built from the "client_data" string of the init node, with an empty
            // string when it is missing.
            this.AddChild("settings", new Settings(initNode.GetString("client_data", string.Empty), new SettingsEvent(), this));

            this.AddChild("heroes", () => new Heroes("heroes", repositories.Get("heroes"), initNode.GetNode("heroes"), new HeroEvent(), this));

            // The init "versions" array is copied into a new list before being handed to Versions.
            this.AddChild("versions", new Versions(repositories.Get(config.VersionsReference), new System.Collections.Generic.List<string>(initNode.GetStringArray("versions"))), true);

            this.AddChild("balloons", () => new Balloons("balloons", repositories.Get("balloons"), initNode.GetNode("balloons"), new BalloonEvent(), this, this.Randoms["fake_battle"]), true);

            // These four values are read directly and are not children, so GetChild cannot reach
            // them.
            this.Scores = repositories.Get("scores");
            this.Match3Repository = repositories.Get("match3");
            this.RegisterTime = initNode.GetInt("register_time", 0);
            this.AnalyticsSources = repositories.Get(config.AnalyticsReference);
        }
    }
}
