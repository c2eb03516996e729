/*
 * Parses one battle's configuration into read-only properties. These cover board setup, such as
 * colors, seeds, map cells and highlighted cells; goals, such as tasks, stars and ratings; and
 * presentation strings. Items are built with the given user. The raw node is kept as DescrNode for
 * keys not parsed here. Most keys fall back to fixed defaults when absent.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.game.models.items;
using Assets.game.models.tasks;
using Item = Assets.game.models.items.Item;

namespace Assets.game.modelsView.pve_maps.zones.battles
{
    using cells;

    public class BattleView : ModelView
    {
        public BattleView(RawNode descrNode, IUser user) : base(descrNode, user)
        {
            DescrNode = descrNode;
            TypeOfBattle = descrNode.GetString("type", string.Empty);
            // Only the exact string "false" turns a battle off. A missing key, "False" or any
            // other text leaves it active.
            Active = descrNode.GetString("active", string.Empty) == "false" ? false : true;
            MapMarker = descrNode.GetString("map_marker", string.Empty);
            MapTarget = descrNode.GetString("map_target", string.Empty);
            MapTargetPosition = descrNode.GetString("map_target_position", string.Empty);
            Description = descrNode.GetString("description", string.Empty);
            // GameValue defaults to 50 when absent.
            GameValue = descrNode.GetInt("value", 50);
            ColorsCount = descrNode.GetInt("colors_count");

            NeedSeed = descrNode.GetBool("need_seed");
            // StartSeeds is always a list, empty when start_seeds is absent, so callers can
            // iterate it without a null check.
            if (descrNode.CheckKey("start_seeds"))
                StartSeeds = new List<int>(descrNode.GetIntArray("start_seeds"));
            else
                StartSeeds = new List<int>();
            CountSeedAttempts = descrNode.GetInt("seed_attempts");

            // Tutorial unlock cells, and highlight cells below, are kept as the sections' raw
            // dictionaries rather than parsed views.
            TutorialUnlockCells = descrNode.GetNode("tutorial_unlock_cells", '/').Dictionary;

            DropDownCounter = descrNode.GetInt("dropdown_counter");

            // Stars keeps the int array exactly as read, with no default.
            Stars = descrNode.GetIntArray("stars");

            // Background falls back to "island" when absent.
            Background = descrNode.GetString("background", "island");

            ShowTalkDialog = descrNode.GetString("talk_dialog", string.Empty);

            InstantFalling = descrNode.GetBool("instant_falling");

            Title = descrNode.GetString("title", string.Empty);

            // Boosters and battle actions keep the string arrays exactly as read.
            Boosters = descrNode.GetStringArray("boosters");
            BattleActions = descrNode.GetStringArray("battle_actions");

            NeedSpendMoves = descrNode.GetBool("needSpendMoves");

            // Tasks are parsed from the tasks section by the Tasks model.
            Tasks = new Tasks(descrNode.GetNode("tasks", '/'));

            Match3Helper = descrNode.GetString("match3helper", string.Empty);
            Match3HelperDescription = descrNode.GetString("match3helper_description", string.Empty);
            
            HighlightCells = descrNode.GetNode("highlight_cells", '/').Dictionary;
            
            // Defaults: AutoStartMap true, DamageModifer 1, crit chance and crit damage 0.
            AutoStartMap = descrNode.GetBool("auto_start_map", true);

            DamageModifer = descrNode.GetInt("damage_modifer", 1);

            CritChance = descrNode.GetInt("crit_chance", 0);
            CritDamage = descrNode.GetInt("crit_damage", 0);
            
            var rn = descrNode.GetNode("items", '/');
            // When the items section is initialised, it is read as an array, with one Item per
            // index built with the user. Otherwise Items is an empty array, never null.
            if (rn.IsInit())
            {
                Items = new Item[rn.Array.Count];
                for (var i = 0; i < Items.Length; i++)
                {
                    Items[i] = new Item(rn.GetNode(i), user);
                }
            }
            else
            {
                Items = new Item[0];
            }

            // Map cells are parsed into typed CellView entries from the map section.
            MapCells = new CellsView(descrNode.GetNode("map", '/'));

            CustomRatings = new Dictionary<string, int>();

            var rn1 = descrNode.GetNode("custom_ratings", '/');
            foreach (var rnRating1 in rn1.Dictionary)
            {
                // Each rating value goes through Convert.ToInt16. Values outside the 16-bit range
                // throw OverflowException, and text values must parse as whole numbers.
                CustomRatings[rnRating1.Key] = System.Convert.ToInt16(rnRating1.Value);
            }

            ShowBoosterHelper = descrNode.GetBool("show_booster_helper", false);
            BoosterHelperConversation = descrNode.GetString("booster_helper_conversation", string.Empty);

            // Rain defaults to -1 when absent.
            Rain = descrNode.GetInt("rain", -1);
        }

        public int GameValue { get; private set; }

        public bool NeedSeed { get; private set; }

        public List<int> StartSeeds { get; private set; }

        public int CountSeedAttempts { get; private set; }

        public string TypeOfBattle { get; private set; }

        public bool Active { get; private set; }

        public string MapMarker { get; private set; }
        public string MapTarget { get; private set; }
        public string MapTargetPosition { get; private set; }

        public string ShowTalkDialog { get; private set; }

        public int DropDownCounter { get; private set; }

        public string Title { get; private set; }
        public string Description { get; private set; }

        public Tasks Tasks { get; private set; }

        public IList<int> Stars { get; private set; }

        public Item[] Items { get; private set; }

        public int ColorsCount { get; private set; }

        public Dictionary<string, object> TutorialUnlockCells { get; private set; }

        public CellsView MapCells { get; private set; }

        public IList<string> Boosters { get; private set; }
        public IList<string> BattleActions { get; private set; }

        public Dictionary<string, int> CustomRatings { get; private set; }

        public string Background { get; private set; }

        public bool InstantFalling { get; private set; }

        public bool NeedSpendMoves { get; private set; }

        public RawNode DescrNode { get; private set; }

        public string Match3Helper { get; private set; }
        public string Match3HelperDescription { get; private set; }
        
        public Dictionary<string, object> HighlightCells { get; private set; }
        
        public bool AutoStartMap { get; private set; }

        public int DamageModifer { get; private set; }

        public int CritChance { get; private set; }

        public int CritDamage { get; private set; }

        public bool ShowBoosterHelper { get; private set; }
        public string BoosterHelperConversation { get; private set; }
        
        public int Rain { get; private set; }
    }
}
