/*
 * Models one PvP raid from setup to settlement. Set takes a builder map, a resource snapshot and a
 * hero. It charges an entry price scaled by the player's highest townhall level, prices the rating
 * win and loss up front, and splits each stored resource evenly over the buildings that store it.
 * Start pays the begin price, tells the hero and raises Started. Complete, which Fail also
 * reaches, turns crushed-building counts into percentages, awards that share of each resource,
 * settles rating by win or loss and raises Completed. Set must run before Complete, which reads
 * the tables it builds.
 */
using System.Collections.Generic;
using Assets.framework.models.buildings;
using Assets.framework.models.divisions;
using Assets.framework.models.heroes;
using Assets.framework.models.map;
using Assets.framework.models.pvp_maps.modelEvent.modelParams;
using game.assets.framework.models.limitedResources;
using assets.framework.models.requirement;
using assets.framework.models.resources.limitedResources;
using assets.framework.models.resources.staticResources;
using assets.framework.core.factories;
using Assets.framework.models.amountBuilders;
using assets.framework.models.prices;
using assets.framework.models.randoms;
using assets.framework.models.rewards;
using assets.framework.models.users;
using assets.framework.core.repositories;
using assets.framework.core.events;
using assets.framework.core.models;
using assets.framework.core.collections;
using Assets.framework.models.pvp_maps.calculators;
using Assets.framework.models.pvp_maps.modelEvent;
using Assets.game.modelsView.resources;
using CrushedBuildings = Assets.game.views.Widgets.UiPvpResourceView.CrushedBuildings;

namespace Assets.framework.models.pvp_maps
{
	public class PvpBattle : LazyModel
	{
		/// <summary>
		/// Award amounts are rounded down to a multiple of this; at 1 the rounding changes nothing.
		/// </summary>
		public readonly int DivisorAmount = 1;
		private readonly StaticResource _playerRating;
		private readonly CurrentDivision _currentDivision;
		/// <summary>
		/// Per-resource rewards keyed by resource id; Complete sets each one's amount and awards
		/// it.
		/// </summary>
		public readonly LazyDictionary<SetAmountReward> PvpRewards;
		public PvpBattleEvent PvpBattleEvent { get; private set; }

		public PriceBuilder LosePricePvp { get; private set; }
		public RewardBuilder WinRewardPvp { get; private set; }

		public IRequirement Requirement { get; private set; }

		public IPrice PriceBegin { get; private set; }
		public PriceBuilder PriceGet { get; private set; }

		public LimitedResources LimitedResources { get { return (LimitedResources) GetChild("resources"); } }
		/// <summary>
		/// Template key → resource id → the share of that resource that one building of the
		/// template holds; rebuilt by Set.
		/// </summary>
		private Dictionary<string, Dictionary<string, int>> _buildingResources;


		public Dictionary<string, Dictionary<string, int>> BuildingResources
		{
			get { return _buildingResources; }
		}

		 /// <summary>
		 /// Resource id → number of storing buildings across all templates. Its keys are the
		 /// lootable resources, and its values are the divisor in every loot percentage.
		 /// </summary>
		 private Dictionary<string, int> _resourceBuildingsCount;

		public Dictionary<string, int> ResourceBuildingsCount
		{
			get { return _resourceBuildingsCount; }
		}

		/// <summary>
		/// Reset to zero in Set. Complete writes PercentCrushed and AmountStars into the replay
		/// node and scales AmountStars into a percentage.
		/// </summary>
		public int PercentCrushed;
		public int AmountStars;
		public int StorageGoldPercentCrushed;
		public int StorageFoodPercentCrushed;

		public BuilderMap BuilderMap { get; private set; }

		/// <summary>
		/// Rating change shown before the fight: the loss price and the full three-star win reward,
		/// both computed in Set.
		/// </summary>
		public int StartRatingPrice { get; set; }
		public int StartRatingReward { get; set; }

		public string OpponentId { get; private set; }

		public bool FakeFriend { get; private set; }

		public int OpponentRating { get; private set; }

		public readonly PvpDifficulty PvpDifficulty;

		/// <summary>
		/// Shared random. Start recalculates it, and Complete passes it on in the completed event.
		/// </summary>
		private readonly Random _random;

		/// <summary>
		/// Reads each price, reward, requirement and difficulty table from its path under
		/// descrNode. The rating and division are kept so that Set and Complete can feed the
		/// calculators.
		/// </summary>
		public PvpBattle(string id, RawNode descrNode, RawNode initNode, PvpBattleEvent pvpBattleEvent, IUser user,
			Random random, StaticResource playerRating, CurrentDivision currentDivision)
			: base(id, descrNode, initNode, pvpBattleEvent, user)
		{
			PvpBattleEvent = pvpBattleEvent;
			
			Requirement = FactoryManager.Instance.Build<Requirement>(descrNode.GetNode("requirement", '/'), user);
			PvpRewards = new LazyDictionary<SetAmountReward>(descrNode.GetNode("resource_amount_rewards", '/'), user);
			PriceBegin = FactoryManager.Instance.Build<Price>(descrNode.GetNode("price_begin", '/'), user);
			PriceGet = new PriceBuilder(descrNode.GetNode("price_get", '/'), user);
			LosePricePvp = FactoryManager.Instance.Build<PriceBuilder>(descrNode.GetNode("lose_price_pvp", '/'), user);
			WinRewardPvp = FactoryManager.Instance.Build<RewardBuilder>(descrNode.GetNode("win_reward_pvp", '/'), user);
			PvpDifficulty = new PvpDifficulty(descrNode.GetNode("pvp_difficulty", '/'));

			_random = random;
			_playerRating = playerRating;
			_currentDivision = currentDivision;
		}

		public Hero CurrentHero { get; private set; }

		/// <summary>
		/// Prepares the battle for one opponent. Per-battle counters from any earlier battle are
		/// reset, and the loot tables are rebuilt from scratch.
		/// </summary>
		public void Set(BuilderMaps builderMaps, RawNode limitedResourcesDescrNode,
			RawNode initNode, ResourcesView resourcesView, Hero hero)
		{
			// Opponent id falls back to "1" when initNode has no friend entry.
			OpponentId = initNode.GetString("friend", "1");
			FakeFriend = initNode.GetBool("fake_friend", false);
			PercentCrushed = 0;
			AmountStars = 0;
			StorageGoldPercentCrushed = 0;
			StorageFoodPercentCrushed = 0;
			CurrentHero = hero;

			// battleLevel ends as the highest numeric level id among the townhall template's
			// buildings on the user's own map "0". For example, ids 1, 3, 2 give 3, which scales
			// PriceGet. A non-numeric id makes int.Parse throw.
			var battleLevel = 0;
			var builderMapCustom = ((BuilderMaps)((IModel)_user).GetChild("builder_maps"))["0"];
			var townhallTemplateCustom = (BuildingTemplate) builderMapCustom.Buildings["townhall"];
			
			foreach (var building in townhallTemplateCustom.GetCollection())
			{
				var level = (Building) building.Value;
				int level_id = int.Parse(level.Level.Id);
				if (level_id > battleLevel)
				{
					battleLevel = level_id;
				}
			}

			PriceGet.Pay(battleLevel);


			// Registered before the loot split below, which reads LimitedResources amounts through
			// this child.
			AddChild("resources",
			         () => new LimitedResources("resources", limitedResourcesDescrNode,
			                                    initNode.GetNode("resources", '/'),
			                                    new LimitedResourceEvent(), _user), false);

			// OpponentRating defaults to 0 when the pvp entry is absent. Both calculators get
			// difference = opponent minus player rating and the division size, and are evaluated
			// at the division's Vdiv.
			OpponentRating = initNode.GetInt("pvp", 0);
			{
				// stars is fixed at 100 here, so StartRatingReward is what a full three-star win
				// gives.
				var calculator = (PvpAmountCalculator)WinRewardPvp.Calculator;
				calculator.SetParams(new Dictionary<string, float>
				{
					{"stars", 100},
					{"difference", (OpponentRating - _playerRating.Amount)},
					{"divisonSize", _currentDivision.Division.Size}
				});
				StartRatingReward = calculator.Number(_currentDivision.Vdiv);

				var calculatorLosePrice = (PvpAmountCalculator)LosePricePvp.Calculator;
				calculatorLosePrice.SetParams(new Dictionary<string, float>
				{
					{"player_pvp", _playerRating.Amount},
					{"difference", OpponentRating - _playerRating.Amount},
					{"divisonSize", _currentDivision.Division.Size}
				});
				StartRatingPrice = calculatorLosePrice.Number(_currentDivision.Vdiv);
			}

			// limitedResources is the inverse of _buildingResources: resource id → template key →
			// how many buildings of that template store it.
			_buildingResources = new Dictionary<string, Dictionary<string, int>>();
			var limitedResources = new Dictionary<string, Dictionary<string, int>>();

			BuilderMap = builderMaps["0"];

			foreach (var buildingTemplate in BuilderMap.Buildings)
			{
				var buildingCollection = buildingTemplate.Value.GetCollection();
				foreach (var rawBuildingKeyValue in buildingCollection)
				{
					var building = (Building)rawBuildingKeyValue.Value;

					var storageEffect = building.Level.StorageEffectReward;

					// A building counts as a loot holder only if its storage effect boosts a
					// limited resource and that resource's view is marked Stored.
					if (storageEffect is LimitedResourceBoostReward)
					{
						var storageReward = (LimitedResourceBoostReward)storageEffect;

						var resourceToStore = storageReward.PinReward().PathResult.GetResult<LimitedResource>();
						var resourceView = resourcesView[resourceToStore.Id];

						if (resourceView.Stored)
						{
							if (!limitedResources.ContainsKey(resourceToStore.Id))
							{
								limitedResources[resourceToStore.Id] = new Dictionary<string, int>();
							}

							if (!limitedResources[resourceToStore.Id].ContainsKey(buildingTemplate.Key))
							{
								limitedResources[resourceToStore.Id][buildingTemplate.Key] = 1;
							}
							else
							{
								limitedResources[resourceToStore.Id][buildingTemplate.Key]++;
							}

							// The entry is created at 0 and set to the per-building share in the
							// pass below.
							if (!_buildingResources.ContainsKey(buildingTemplate.Key))
							{
								_buildingResources[buildingTemplate.Key] = new Dictionary<string, int>();
							}

							if (!_buildingResources[buildingTemplate.Key].ContainsKey(resourceToStore.Id))
							{
								_buildingResources[buildingTemplate.Key][resourceToStore.Id] = 0;
							}
						}
					}
				}
			}

			_resourceBuildingsCount = new Dictionary<string, int>();

			// Every entry here counted at least one building, so buildingsCount is never zero. For
			// example, 900 gold over 2 storages and 1 townhall gives a count of 3 and a share of
			// 300 for each template holding gold. Integer division drops remainders.
			foreach (var resources in limitedResources)
			{
				var buildingsCount = 0;
				foreach (var resourceBuilding in resources.Value)
				{
					buildingsCount += resourceBuilding.Value;
				}

				foreach (var resourceBuilding in _buildingResources)
				{
					if (resourceBuilding.Value.ContainsKey(resources.Key))
					{
						resourceBuilding.Value[resources.Key] = LimitedResources[resources.Key].Amount / buildingsCount;
					}
				}

				_resourceBuildingsCount[resources.Key] = buildingsCount;
			}
		}

		/// <summary>
		/// Pays the begin price. The hero, if any, is told the battle started before the Started
		/// event carries the opponent id and hero.
		/// </summary>
		public virtual void Start()
		{
			PriceBegin.Pay();

			if (CurrentHero != null)
			{
				CurrentHero.BattleStarted();
			}
			
			// The value is discarded; the call runs for its recalculate effect before the event
			// fires.
			_random.GetInt(0, recalculate: true);

			Event.Call(
				PvpBattleEvent.Started,
				this, new PvpBattleStartParams(OpponentId, CurrentHero),
				_user);
		}

		/// <summary>
		/// Routes a loss through Complete with result false and zero score and fuuuFactor. Loot for
		/// crushed buildings is still awarded and the lose price is paid.
		/// </summary>
		public void Fail(CrushedBuildings crushedBuildings, string replay = "")
		{
			Complete(0, crushedBuildings, replay, false, 0);
		}

		/// <summary>
		/// Sums the current amount of every lootable resource, that is, each key of
		/// _resourceBuildingsCount.
		/// </summary>
		public int GetResourceAmount()
		{
			var resourceAmount = 0;
			foreach (var resources in _resourceBuildingsCount)
			{
				resourceAmount += LimitedResources[resources.Key].Amount;
			}
			return resourceAmount;
		}

		/// <summary>
		/// Previews loot without awarding it: for each resource, crushed buildings over storing
		/// buildings, times the amount. With 2 of 3 gold buildings crushed and 900 gold this gives
		/// 600. Complete first truncates to 66% and awards 594.
		/// </summary>
		public Dictionary<string,int> GetResourceAward(CrushedBuildings crushedBuildings)
		{
			var rawAwards = new Dictionary<string, int>();
			var awards = new Dictionary<string, int>();

			// Crushed counts add up per resource across every template that stores it. Templates
			// absent from _buildingResources are skipped.
			foreach (var crushedBuilding in crushedBuildings.Buildings)
			{
				if (_buildingResources.ContainsKey(crushedBuilding.Key))
				{
					foreach (var buildingResource in _buildingResources[crushedBuilding.Key])
					{
						if (!rawAwards.ContainsKey(buildingResource.Key))
						{
							rawAwards[buildingResource.Key] = crushedBuilding.Value;
						}
						else
						{
							rawAwards[buildingResource.Key] += crushedBuilding.Value;
						}
					}
				}
			}

			foreach (var resource in _resourceBuildingsCount)
			{
				if (rawAwards.ContainsKey(resource.Key))
				{
					var maxAmount = LimitedResources[resource.Key].Amount;

					var amount = (int) ((float) rawAwards[resource.Key]/resource.Value*maxAmount);
					awards[resource.Key] = amount;
				}
			}
			return awards;
		}

		/// <summary>
		/// Settles the battle in this order: cools the hero down, awards loot, settles rating, then
		/// raises Completed.
		/// </summary>
		public virtual void Complete(int score, CrushedBuildings crushedBuildings, string replay, bool result, int fuuuFactor)
		{
			if (CurrentHero != null)
			{
				CurrentHero.Cooldown();
			}
			var rawAwards = new Dictionary<string, int>();

			foreach (var crushedBuilding in crushedBuildings.Buildings)
			{
				if (_buildingResources.ContainsKey(crushedBuilding.Key))
				{
					foreach (var buildingResource in _buildingResources[crushedBuilding.Key])
					{
						if (!rawAwards.ContainsKey(buildingResource.Key))
						{
							rawAwards[buildingResource.Key] = crushedBuilding.Value;
						}
						else
						{
							rawAwards[buildingResource.Key] += crushedBuilding.Value;
						}
					}
				}
			}

			// awards maps each resource id to its whole percent crushed and goes out as the
			// event's RewardsPercentage.
			var awards = new Dictionary<string, float>();

			foreach (var resource in _resourceBuildingsCount)
			{
				if (rawAwards.ContainsKey(resource.Key))
				{
					var maxAmount = LimitedResources[resource.Key].Amount;

					// The percent is truncated before scaling: 2 of 3 crushed gives 66, and 66% of
					// 900 gold is 594. The amount then drops to a multiple of DivisorAmount.
					var percentCrushed = (int)((float)rawAwards[resource.Key] / resource.Value * 100);
					var amount = (int)(percentCrushed * maxAmount / 100f);
					amount = amount - amount%DivisorAmount;
					var pvpReward = PvpRewards[resource.Key];
					pvpReward.SetAmount(amount);
					pvpReward.Award();

					awards[resource.Key] = percentCrushed;
				}
			}

			// Stars become a percentage for the calculator: 0, 1, 2 and 3 stars give 0, 33, 66 and
			// 100.
			var amountStars = AmountStars*100/3;
			var currentDivision = (CurrentDivision)((IModel)_user).GetChild("current_division");
			
			// A win awards WinRewardPvp scaled by the earned stars, and anything else pays
			// LosePricePvp. The parameters are set again with the current ratings just before use.
			if (result)
			{
				var pvpWinCalculator = (PvpAmountCalculator)WinRewardPvp.Calculator;
				pvpWinCalculator.SetParams(new Dictionary<string, float>
				{
					{"stars", amountStars},
					{"difference", OpponentRating - _playerRating.Amount},
					{"divisonSize", _currentDivision.Division.Size}
				});
				WinRewardPvp.Award(currentDivision.Vdiv);
			}
			else
			{
				var pvpLoseCalculator = (PvpAmountCalculator)LosePricePvp.Calculator;
				pvpLoseCalculator.SetParams(new Dictionary<string, float>
				{
					{"player_pvp", _playerRating.Amount},
					{"difference", OpponentRating - _playerRating.Amount},
					{"divisonSize", _currentDivision.Division.Size}
				});
				LosePricePvp.Pay(currentDivision.Vdiv);
			}

			// The replay node carries the raw star count and PercentCrushed, while the event's
			// StarsAmount is the percentage form.
			var node = new Dictionary<string, object>
			{
				{"stars", AmountStars},
				{"percent", PercentCrushed}
			};

			Event.Call(
				PvpBattleEvent.Completed,
				this, new PvpBattleCompleteParams(replay, node, awards, OpponentId, amountStars, _random, fuuuFactor),
				_user);
		}
	}
}
