/*
 * Loads a friend's base as a PvP opponent and hands back a ready battle through OnLoaded.
 * FindMatch runs once per attempt: in a tutorial it feeds the tutorial player's data straight in,
 * otherwise it checks the battle requirement, the hired hero and the price at the player's highest
 * townhall level, and may show a purchase dialog or a warning first. It then sends "get_friend";
 * an "empty" result sends "init_pvp", whose success asks again, with _count bounding the loop.
 * LoadOpponent, queued on the Update loop, turns the opponent's buildings and painted cells into
 * map entries and summary tasks, adds hero stats, sets the battle and raises OnLoaded. Destroy
 * stops further requests and drops every callback.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.repositories;
using Assets.game.modelsView.buildings;
using Assets.game.modelsView.buildings.levels;
using Assets.game.modelsView.heroes;
using Assets.game.modelsView.map;
using Assets.game.modelsView.pve_maps.zones.battles;
using Assets.game.stateManager;
using Assets.game.stateManager.display;
using Assets.game.views.Dialogs;
using Assets.game.views.Field;
using Assets.game.views.Prices.SetAmount;
using assets.framework.core.factories;
using Assets.framework.models.buildings;
using Assets.framework.models.cells;
using Assets.framework.models.heroes;
using Assets.framework.models.map;
using assets.framework.models.prices;
using Assets.framework.models.pvp_maps;
using assets.framework.models.resources.limitedResources;
using assets.framework.service;
using Assets.game.logger;
using Assets.game.views;
using fastJSON;

namespace Assets.game.Components
{
    public class FindFriendController
    {
        /// <summary>
        /// Callbacks are plain delegate fields that are invoked only after a null check, so any of
        /// them may be left unset.
        /// </summary>
        public Action OnLoadingFriendScreenComplete;
        public Action OnRequirementCheckFalse;
        public Action OnPriceCheckFalse;
        public Action OnShieldCheckFalse;
        public Action<Dictionary<string, object>> OnLoaded;
        public Action OnAvailableAction;

        /// <summary>
        /// Re-entry guard for FindMatch. It is set at the start of an attempt, reset to false when
        /// a requirement or price check fails so the player can try again, and set to true by
        /// OnInitCompleteError.
        /// </summary>
        private bool _friendLoaded;
        private readonly StateManager _stateManager;
        private bool _isSlide;
        private FieldView _oldFieldView;

        /// <summary>
        /// Retry budget for GetOpponent, decremented before each request: starting at 5, calls one
        /// to four send "get_friend" (count 4, 3, 2, 1) and the fifth reports an "empty" error
        /// instead.
        /// </summary>
        private int _count = 5;

        /// <summary>
        /// When true, LoadOpponent uses the player's own builder maps as the opponent's; the
        /// tutorial path clears it.
        /// </summary>
        private bool _test;
        private bool _destoyed;

        /// <summary>
        /// Key into PvpMapsViewRawNode that selects the battle view template; the tutorial path may
        /// switch it to "1".
        /// </summary>
        private string _pvpBattleViewId = "0";

        /// <summary>
        /// Outside the tutorial, FindMatch reads Hero.Hired, so a hero is needed there;
        /// LoadOpponent treats a null hero as zero combat stats.
        /// </summary>
        public FindFriendController(StateManager stateManager, string friendId = "", Hero hero = null, bool test = false)
        {
            _stateManager = stateManager;
            _friendLoaded = false;

            FriendId = friendId;
            Hero = hero;

            _count = 5;

            _test = test;
        }

        public bool IsTutorial { get; set; }

        public Hero Hero { get; private set; }
        public string FriendId { get; private set; }

        /// <summary>
        /// Both values are only passed on to the OnLoaded data as "isSlide" and "oldField", so they
        /// must be set before loading finishes.
        /// </summary>
        public void SetSlide(bool isActive, FieldView oldFfieldView)
        {
            _isSlide = isActive;
            _oldFieldView = oldFfieldView;
        }

        public void FindMatch()
        {
            if (_friendLoaded) return;

            _friendLoaded = true;

            // The avatar view is hidden only when the current screen is a PvP screen.
            var screen = _stateManager.Display.CurrentScreen as UiPvPScreenView;

            if (screen != null)
            {
                screen.HideAvatarView();
            }

            // The tutorial path skips every requirement and price check and never resets
            // _friendLoaded.
            if (_stateManager.TutorialDirector.IsEnabled)
            {
                if (OnAvailableAction != null)
                {
                    OnAvailableAction();
                }

                FriendId = string.Empty;
                _test = false;

                _stateManager.TutorialDirector.SkipCondition("pvp_find_match");

                // The version flag picks battle view template "1" instead of "0".
                _pvpBattleViewId = _stateManager.Player.Versions.Check("pvp_start_d") ? "1" : "0";

                GetFakeOpponent(_stateManager.Views.TutorialsView["0"].TutorialPlayer);

                return;
            }

            // Finds the highest townhall level on map "0" by parsing each building's level id,
            // e.g. levels "3" and "5" give 5; with no townhall it stays 0.
            var townhallLevel = 0;
            var builderMap = _stateManager.Player.BuilderMaps["0"];
            var buildingTemplate = builderMap.Buildings["townhall"];

            foreach (var keyValuePair in buildingTemplate.GetCollection())
            {
                var building = (Building) keyValuePair.Value;
                var level = int.Parse(building.Level.Id);

                if (level > townhallLevel)
                {
                    townhallLevel = level;
                }
            }

            var pvpBattle = _stateManager.Player.CurrentPvP;

            // A failed requirement or an unhired hero releases the guard before notifying, so
            // FindMatch can be called again.
            if (!pvpBattle.Requirement.Check() || !Hero.Hired)
            {
                _friendLoaded = false;

                if (OnRequirementCheckFalse != null)
                {
                    OnRequirementCheckFalse();
                }

                return;
            }

            if (!PvpBattlePriceCheck(townhallLevel))
            {
                _friendLoaded = false;

                // The number of units the price needs at this townhall level, used to check
                // whether storage can ever hold it.
                var count = _stateManager.Player.CurrentPvP.PriceGet.Calculator.Number(townhallLevel);
                var price = _stateManager.Player.CurrentPvP.PriceGet.Price;
                // The factory builds the price view matching the price type, and the view is built
                // only to reach its resource.
                var priceView = (SetAmountPriceView)FactoryManager.Instance.Build<StateManager, SetAmountPrice>(typeof(SetAmountPriceView), price.Type, _stateManager, price);
                var limitedResource = priceView.Resource as LimitedResource;

                // Prices paid in a resource that is not a LimitedResource get no purchase offer,
                // only the failure callback.
                if (limitedResource == null)
                {
                    if (OnPriceCheckFalse != null)
                    {
                        OnPriceCheckFalse();
                    }

                    return;
                }

                // Offers to buy the shortfall only if the full capacity can hold the needed
                // amount: Maximum 1000 plus Boost 200 covers a count of 1100 but not 1300, which
                // shows the warning instead.
                if (limitedResource.Maximum + limitedResource.Boost >= count)
                {
                    var model = new UiBuyBattleForCrystalsDialog(_stateManager, limitedResource, count);

                    var dialog = _stateManager.Display.ShowDialog("UiSkipRequirement",
                        new Dictionary<string, object>
                        {
                            {"dialogModel", model}
                        }) as UiDialogController;

                    // Confirming calls FindMatch again; this works because _friendLoaded was reset
                    // above, and the price check then runs anew.
                    dialog.OnConfirmed += isConfirmed =>
                    {
                        if (isConfirmed)
                        {
                            FindMatch();
                        }
                        else
                        {
                            if (OnPriceCheckFalse != null)
                            {
                                OnPriceCheckFalse();
                            }
                        }
                    };
                }
                else
                {
                    // The warning has only a Yes button, and the failure callback fires right away
                    // without waiting for it.
                    _stateManager.Display.ShowDialog("UIConfirmView",
                        new Dictionary<string, object>
                        {
                            {"title", "ui-warning"},
                            {"text", "ui-storages_too_small"},
                            {"onlyYesButton", true},
                            {"yesButtonText", "ui-continue"}
                        });

                    if (OnPriceCheckFalse != null)
                    {
                        OnPriceCheckFalse();
                    }
                }

                return;
            }

            if (OnAvailableAction != null)
            {
                OnAvailableAction();
            }

            // let's make actual request process
            GetOpponent();
        }

        private bool PvpBattlePriceCheck(int townhallLevel)
        {
            return _stateManager.Player.CurrentPvP.PriceGet.Check(townhallLevel);
        }

        /// <summary>
        /// Feeds a prepared node into the same handler as a server response, so tutorial and real
        /// opponents share one loading path.
        /// </summary>
        public void GetFakeOpponent(RawNode playerRawNode)
        {
            OnGetOpponentComplete(playerRawNode);
        }

        private void GetOpponent()
        {

            // Exhausting the budget ends the loop through the error handler with an "empty"
            // result.
            _count--;
            if (_count <= 0)
            {
                OnInitCompleteError(new RawNode(new Dictionary<string, object> { { "result", "empty" } }));
                return;
            }

            if (_destoyed)
            {
                return;
            }

            // Success goes to OnGetOpponentComplete and failure to OnInitCompleteError;
            // compression follows the config.
            _stateManager.Service.SingleRequest(new Request("get_friend", new Dictionary<string, object>
            {
                { "friend", FriendId },
            },
                OnGetOpponentComplete, OnInitCompleteError), _stateManager.Config.UseRequestsCompression, 0d);
        }

        /// <summary>
        /// Sends "init_pvp" without parameters; its success calls GetOpponent again, which makes
        /// the retry loop that _count bounds.
        /// </summary>
        private void InitPvpRequest()
        {
            if (_destoyed)
            {
                return;
            }

            _stateManager.Service.SingleRequest(new Request("init_pvp", null, OnInitComplete, OnInitCompleteError), false, 0d);
        }

        private void OnGetOpponentComplete(RawNode rawNode)
        {
            // An "empty" result means no opponent data yet, so the server is asked to prepare it
            // and the request is repeated.
            if (rawNode.GetString("result", string.Empty) == "empty")
            {
                InitPvpRequest();

                return;
            }

            // Loading is queued for the Update loop through SyncCaller instead of running inside
            // the response callback.
            SyncCaller.Add(delegate { LoadOpponent(rawNode); }, SyncCallerLoop.Update);
        }

        private void LoadOpponent(RawNode rawNode)
        {
            // Builds the opponent's maps from the response's "builder_maps" node.
            var opponentBuilderMaps = new BuilderMaps("current_pvp",
                _stateManager.Repositories.Get("builder_maps"),
                rawNode.GetNode("builder_maps", '/'),
                new BuilderMapEvent(),
                _stateManager.Player);

            if (_test)
            {
                opponentBuilderMaps = _stateManager.Player.BuilderMaps;
            }

            // The template, its tasks and its map are copied one level deep, so keys added below
            // do not change the shared template nodes.
            var mapRawNode = _stateManager.Views.PvpMapsViewRawNode.GetNode(_pvpBattleViewId, '/');

            var battleViewData = new Dictionary<string, object>(mapRawNode.Dictionary);
            var taskp = new RawNode(new Dictionary<string, object>(mapRawNode.GetNode("tasks", '/').Dictionary));
            var mapp = new RawNode(new Dictionary<string, object>(mapRawNode.GetNode("map", '/').Dictionary));

            var mapView = _stateManager.Views.BuilderMapsView["0"];
            var basespendResourceDict = new Dictionary<string, object>();

            var countOppRes = 0;
            var townhallLevel = 0;

            // Each placed building of each type on map "0" becomes a map entry, and each type's
            // placed count feeds the task totals.
            foreach (var buildingKeyValuePair in opponentBuilderMaps["0"].Buildings)
            {
                var buildingView = mapView.BuildingsView[buildingKeyValuePair.Key];
                var count = 0;
                var buildignsCollection = buildingKeyValuePair.Value.GetCollection();

                foreach (var building in buildignsCollection)
                {
                    var b = (Building) building.Value;

                    // Buildings without cells are not placed on the field and are skipped
                    // entirely.
                    if (b.Cells == null || b.Cells != null && new List<int>(b.Cells).Count == 0)
                    {
                        continue;
                    }

                    var levelView = buildingView.LevelsView[b.Level.Id];
                    // Each entry starts from the level's Match3 data; an illusion building with a
                    // matching real building gets only an "element" instead.
                    var onshieldRes = new Dictionary<string, object>(levelView.Match3.Dictionary);
                    var cell = levelView.GetViewCell(b.Size, b.Cells);
                    var cellString = cell.ToString();

                    if (buildingView.Category == "illusion")
                    {
                        var result = GetElementForIllusion(opponentBuilderMaps, buildingView);

                        if (result != null)
                        {
                            onshieldRes = new Dictionary<string, object> {{"element", result}};
                        }
                    }

                    onshieldRes["pvp_building_task"] = buildingView.Match3Task != null;

                    // Fences get one entry per cell, each with its own copy of the data; other
                    // buildings get one entry under their view cell key.
                    if (buildingView.Id.Contains("fence"))
                    {
                        foreach (var index in b.Cells)
                        {
                            mapp.Concatenate(new RawNode(new object[] { index.ToString(), new Dictionary<string, object>(onshieldRes) }));
                        }
                    }
                    else
                    {
                        mapp.Concatenate(new RawNode(new object[] { cellString, onshieldRes }));
                    }
                    
                    // After the skip above, this counts every remaining building, so count ends as
                    // the number of placed buildings of this type.
                    if ((b.Cells).Count > 0)
                    {
                        count++;
                    }
                }

                // Totals are keyed by IllusionFor when set, so illusions count toward the building
                // they imitate: one "townhall" plus two illusions of it give a value of 3.
                if (buildingView.Match3Task != null && buildignsCollection.Count > 0)
                {
                    var key = !string.IsNullOrEmpty(buildingView.IllusionFor) ? buildingView.IllusionFor : buildingView.Id;
                    
                    if (!basespendResourceDict.ContainsKey(key))
                    {
                        var d = buildingView.Match3Task.Dictionary;
                        d["value"] = count;
                        basespendResourceDict[key] = d;
                    }
                    else
                    {
                        var existDictionary = basespendResourceDict[key] as Dictionary<string, object>;
                        var value = (int) existDictionary["value"];
                        value += count;
                        existDictionary["value"] = value;
                    }
                }
            }

            var node1 = new Dictionary<string, object>
            {
                {"id", "buildings"},
                {"type", "buildings"},
                {"value", 0}
            };

            var node2 = new Dictionary<string, object>
            {
                {"id", "storages"},
                {"type", "storages"},
                {"value", 0}
            };

            var node3 = new Dictionary<string, object>
            {
                {"id", "base_buildings"},
                {"type", "base_buildings"},
                {"base_building", "townhall"},
                {"value", 0}
            };

            // Every task adds to the buildings total, gold and food storages also add to storages,
            // and townhall adds to base_buildings: townhall 1, storage_gold 2, another type 3 give
            // 6, 2 and 1.
            foreach (var keyValuePair in basespendResourceDict)
            {
                var existDictionary = keyValuePair.Value as Dictionary<string, object>;
                var value = (int) existDictionary["value"];
                var value1 = (int) node1["value"];
                value1 += value;
                node1["value"] = value1;

                if (keyValuePair.Key == "storage_gold" ||
                    keyValuePair.Key == "storage_food")
                {
                    var value3 = (int) node2["value"];
                    value3 += value;
                    node2["value"] = value3;
                }

                if (keyValuePair.Key == "townhall")
                {
                    var value4 = (int) node3["value"];
                    value4 += value;
                    node3["value"] = value4;
                }
            }

            // Per-type totals are replaced by the summary tasks under keys "0", "1" and "2", and a
            // summary with value 0 is left out, so "0" and "2" can appear without "1".
            basespendResourceDict.Clear();

            var v = (int) node1["value"];

            if (v != 0)
            {
                basespendResourceDict.Add("0", node1);
            }

            v = (int) node2["value"];

            if (v != 0)
            {
                basespendResourceDict.Add("1", node2);
            }


            v = (int) node3["value"];

            if (v != 0)
            {
                basespendResourceDict.Add("2", node3);
            }

            // Painted cells add a "decal", either merged into that cell's building entry or as a
            // new entry keyed by the cell.
            foreach (var decalKeyValuePair in opponentBuilderMaps["0"].Cells)
            {
                var cellId = decalKeyValuePair.Value.GetPaintId();

                // A null, empty or "0" paint id means the cell is unpainted.
                if (string.IsNullOrEmpty(cellId) || cellId == "0")
                {
                    continue;
                }

                if (mapp.Dictionary.ContainsKey(decalKeyValuePair.Key))
                {
                    var dict1 = new Dictionary<string, object>
                    {
                        {"decal", cellId}
                    };

                    var node4 = mapp.GetNode(decalKeyValuePair.Key, '/');
                    node4.Concatenate(new RawNode(dict1));
                }
                else
                {
                    var dict1 = new Dictionary<string, object>
                    {
                        { "decal", cellId }
                    };

                    var dict2 = new Dictionary<string, object>
                    {
                        {decalKeyValuePair.Key, dict1}
                    };

                    mapp.Concatenate(new RawNode(dict2));
                }
            }

            foreach (var basePendRes in basespendResourceDict)
            {
                taskp.Concatenate(new RawNode(new[] {basePendRes.Key, basePendRes.Value}));
            }

            battleViewData["tasks"] = taskp.Dictionary;
            battleViewData["map"] = mapp.Dictionary;

            // Hero combat stats default to 0 when there is no hero.
            var damageModifer = 0;
            var critChance = 0;
            var critDamage = 0;

            if (Hero != null)
            {
                var levelView = _stateManager.Views.HeroesView[Hero.Id].Levels[Hero.CurrentLevel.Id];

                damageModifer = levelView.DamageModifer;
                critChance = levelView.CritChance;
                critDamage = levelView.CritDamage;
            }

            // Add throws if the map view template already holds one of these keys.
            battleViewData.Add("damage_modifer", damageModifer);
            battleViewData.Add("crit_chance", critChance);
            battleViewData.Add("crit_damage", critDamage);

            var battleView = new BattleView(new RawNode(battleViewData), _stateManager.Player);

            PvpBattle battle;

            // The tutorial fills the player's FakePvP battle instead of CurrentPvP.
            if (_stateManager.TutorialDirector.IsEnabled)
            {
                battle = _stateManager.Player.FakePvP;
            }
            else
            {
                battle = _stateManager.Player.CurrentPvP;
            }

            var limitedResourceRepo = _stateManager.Repositories.Get("limited_resources");

            // The battle gets the opponent maps and the raw response along with the hero.
            battle.Set(opponentBuilderMaps, limitedResourceRepo, rawNode, _stateManager.Views.LimitedResourcesView, Hero);

            var data = new Dictionary<string, object>
            {
                {"battle", battle},
                {"battleView", battleView},
                {"isVignette", true},
                {"isSlide", _isSlide},
                {"oldField", _oldFieldView},
                {"friend_id", FriendId}
            };

            if (OnLoaded != null)
            {
                OnLoaded(data);
            }
        }

        /// <summary>
        /// Returns the illusion's id joined to the highest level of the building it imitates, e.g.
        /// id "x" and a best level of 4 give "x_4", or null if the opponent has no such building;
        /// buildings without cells count here too.
        /// </summary>
        private string GetElementForIllusion(BuilderMaps builderMaps, BuildingView buildingTemplateViewIllusion)
        {
            var maxLevel = -1;
            var mapView = _stateManager.Views.BuilderMapsView["0"];

            foreach (var buildingTemplate in builderMaps["0"].Buildings)
            {
                var buildingView = mapView.BuildingsView[buildingTemplate.Key];
                var buildignsCollection = buildingTemplate.Value.GetCollection();

                foreach (var building in buildignsCollection)
                {
                    var b = (Building) building.Value;

                    if (buildingView.Id == buildingTemplateViewIllusion.IllusionFor && int.Parse(b.Level.Id) > maxLevel)
                    {
                        maxLevel = int.Parse(b.Level.Id);
                    }
                }
            }

            if (maxLevel == -1)
            {
                return null;
            }

            return buildingTemplateViewIllusion.Id + "_" + maxLevel;
        }

        /// <summary>
        /// The init response is ignored; it only triggers another opponent request.
        /// </summary>
        private void OnInitComplete(RawNode obj)
        {
            GetOpponent();
        }

        /// <summary>
        /// Handles request failures and the exhausted retry budget alike: the node is logged and
        /// shown as JSON, with fixed text if serialization throws.
        /// </summary>
        private void OnInitCompleteError(RawNode rawNode)
        {
            if(_destoyed) return;

            string json;
            try
            {
                json = JSON.Instance.ToJSON(rawNode.Dictionary);
                GameLogger.LogError(json);
            }
            catch
            {
                json = "waiting time left";
                GameLogger.LogError(json);
            }

            _stateManager.Display.ShowDialog("UIMessageBoxDialog",
                new Dictionary<string, object> {{"text", json}});

            // The guard stays set after an error, so later FindMatch calls do nothing.
            _friendLoaded = true;
        }

        /// <summary>
        /// Later responses and queued retries stop at the _destoyed checks and find no callbacks to
        /// raise.
        /// </summary>
        public void Destroy()
        {
            _destoyed = true;
            OnLoadingFriendScreenComplete = null;
            OnRequirementCheckFalse = null;
            OnPriceCheckFalse = null;
            OnShieldCheckFalse = null;
            OnLoaded = null;
            OnAvailableAction = null;
        }
    }
}
