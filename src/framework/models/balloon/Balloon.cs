/*
 * Models one balloon whose islands are drawn at random from those whose requirements currently
 * pass. Generate resets the balloon state and picks the islands. It also moves the generation
 * timestamp forward and awards the generation reward. CheckBaloonAvailable then reports whether
 * the current period is still open. IslandHaveChest names the island that holds the chest by
 * drawing from the chest random stream over AvailableIslands, so it depends on Generate having
 * filled that list. Each state change raises an event from the shared BalloonEvent.
 */
using System.Collections.Generic;
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.models.randoms;
using assets.framework.models.requirement;
using assets.framework.models.rewards;
using assets.framework.models.time;
using assets.framework.models.users;
using Assets.framework.models.balloon.islands;
using Randoms = assets.framework.models.randoms.Randoms;

namespace Assets.framework.models.balloon {
	public class Balloon : LazyModel {
		public Balloon(string id, RawNode descrNode, RawNode initNode, BalloonEvent balloonEvent, IUser user, Random match3Random) : base(id, descrNode, initNode, balloonEvent, user) {
			BalloonEvent = balloonEvent;
			Requirement = FactoryManager.Instance.Build<Requirement>(descrNode.GetNode("requirement", '/'), user);
			Reward = FactoryManager.Instance.Build<Reward>(descrNode.GetNode("reward", '/'), user);
			GenerateReward = FactoryManager.Instance.Build<Reward>(descrNode.GetNode("generate_reward", '/'), user);
			LastGeneratedTs = initNode.GetLong("last_generated_ts", 0);
			GenerateTime = descrNode.GetInt("generate_time", 0);
			_islandsRandomId = descrNode.GetString("islands_random", string.Empty);
			_chestRandomId = descrNode.GetString("chest_random", string.Empty);
			_islandsCount = descrNode.GetInt("islands_count", 0);
			ChestOpened = initNode.GetBool("chest_opened", false);
			// The islands collection is passed as a factory lambda rather than an instance, and it
			// receives the match-3 random source that the island battles use.
			AddChild("islands", () => new BalloonIslands("islands", descrNode.GetNode("islands", '/'), initNode.GetNode("islands", '/'), BalloonEvent.BalloonIslandEvent, user, match3Random));
			AvailableIslands = new List<string>(initNode.GetStringArray("available_islands"));
			IslandsCleared = new List<string>(initNode.GetStringArray("islands_cleared"));
		}

		private readonly string _islandsRandomId;
		private readonly string _chestRandomId;
		private readonly int _islandsCount;

		public BalloonEvent BalloonEvent { get; private set; }
		public IRequirement Requirement { get; private set; }
		public IReward Reward { get; private set; }
		public IReward GenerateReward { get; private set; }
		public BalloonIslands BalloonIslands { get { return (BalloonIslands) GetChild("islands"); } }
		public List<string> AvailableIslands { get; private set; }
		public List<string> IslandsCleared { get; private set; }
		public long LastGeneratedTs { get; private set; }
		public int GenerateTime { get; private set; }
		public bool ChestOpened { get; private set; }
		public string IslandWithChestId { get; private set; }

		public void IslandClear(string islandId) {
			IslandsCleared.Add(islandId);
			Event.Call(BalloonEvent.IslandCleared, this, new BalloonIslandIdParams(islandId), _user);
		}

		public void Generate() {
			ChestOpened = false;
			IslandWithChestId = string.Empty;
			IslandsCleared.Clear();
			AvailableIslands.Clear();
			var islandsClear = new List<string>();
			// Only islands whose requirement passes at this moment can be picked.
			foreach (var item in BalloonIslands) {
				var island = item.Value;
				if (island.Requirement.Check())
					islandsClear.Add(item.Key);
			}
			// Sorting gives the candidate ids a fixed order, so the same random draw selects the
			// same island whatever order the dictionary enumerates in.
			islandsClear.Sort();
			var randoms = (Randoms)_user.GetChild("randoms");
			var random = randoms[_islandsRandomId];
			// Each pick removes its island from the candidate list, so no island appears twice in
			// AvailableIslands.
			for (var i = 0; i < _islandsCount; i++) {
				var index = random.FromRange(islandsClear.Count);
				AvailableIslands.Add(islandsClear[index]);
				islandsClear.RemoveAt(index);
			}
			var time = TimeValue.GetUnixTime();
			// Moves the timestamp forward in whole GenerateTime steps to the last period start
			// before now. For example, 1000 with a period of 300 at time 1700 becomes 1300 and
			// then 1600, and stops there because 1900 is not below 1700.
			while (LastGeneratedTs + GenerateTime < time)
				LastGeneratedTs += GenerateTime;
			var chestRandom = randoms[_chestRandomId];
			// The chest stream is read here and the result is discarded; IslandHaveChest later
			// reads the same stream.
			chestRandom.GetInt(1);

			GenerateReward.Award();
			Event.Call(BalloonEvent.Generated, this, new BaloonGeneratedParams(), _user);
		}

		public bool CheckBaloonAvailable() {
			// True while now is before the end of the current period. With a timestamp of 1600 and
			// a period of 300, it holds until time 1900.
			return LastGeneratedTs + GenerateTime > TimeValue.GetUnixTime();
		}

		public bool IslandHaveChest(BalloonIsland island) {
			var randoms = (Randoms)_user.GetChild("randoms");
			var random = randoms[_chestRandomId];
			// Draws an index over the islands picked by Generate and compares the island at that
			// index with the given island.
			var index = random.GetInt(AvailableIslands.Count, false);
			var islandId = AvailableIslands[index];
			return islandId == island.Id;
		}

		public void DiscoveredChestOpened(BalloonIsland island) {
			ChestOpened = true;
			Event.Call(BalloonEvent.ChestOpened, this, new BalloonIslandIdParams(island.Id), _user);
		}
	}
}
