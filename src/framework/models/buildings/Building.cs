/*
 * Models one placed building whose level advances through numeric string ids, starting at "0". An
 * empty current id means no level has been completed yet. Buy and Upgrade pay for the next level,
 * stamp Ts and mark the building under construction. Complete then pays and awards the level
 * effects and advances the id. SpeedUp backdates Ts so that the build counts as done, and
 * UpgradeInstant skips construction entirely. The construction checks compare the seconds elapsed
 * since Ts with the next level's BuildTime.
 */
using System.Collections.Generic;
using assets.framework.core.events;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.models.buildings.levels;
using assets.framework.models.resources.renewableResources.dynamicRenewableResource;
using assets.framework.models.time;
using assets.framework.models.users;

namespace Assets.framework.models.buildings {
	public class Building : ModelBase {
		public readonly BuildingEvent BuildingEvent;
		private IUser _user;
		public Levels Levels;
		private bool _underConstruction;
		private string _currentLevelId;

		public Building(string id, RawNode descrNode, RawNode initNode, BuildingEvent buildingEvent, IUser user,
			Levels levels, IList<int> size) : base(id) {

			BuildingEvent = buildingEvent;
			_user = user;
			Levels = levels;
			Size = size;
			Cells = new List<int>(initNode.GetIntArray("cells"));
			_currentLevelId = initNode.GetString("level", string.Empty);
			_underConstruction = initNode.GetBool("under_construction", false);
			Ts = initNode.GetDouble("ts", 0);
			// The dynamic resource child starts at the stored level and is reset through SetLevel
			// whenever the level changes.
			AddChild("dynamic_renewable_resource",
				new DynamicRenewableResource(null,
					descrNode.GetNode("dynamic_renewable_resource", '/'),
					initNode.GetNode("dynamic_renewable_resource", '/'),
					_currentLevelId, BuildingEvent.DynamicRenewableResourceEvent, user));
		}

		public IList<int> Size { get; private set; }
		public IList<int> Cells { get; private set; }

		public Level Level {
			get {
				// A building that has not completed any level reads level "0", so Level is never
				// looked up with an empty id.
				var levelId = _currentLevelId != string.Empty ? _currentLevelId : "0";
				return (Level) Levels.GetChild(levelId);
			}
		}

		public DynamicRenewableResource DynamicRenewableResource {
			get { return (DynamicRenewableResource) GetChild("dynamic_renewable_resource"); }
		}

		public double Ts { get; private set; }

		public void Place(IList<int> cells) {
			Cells = cells;
		}

		public void Remove() {
			Cells.Clear();
		}

		public void SpeedUp() {
			var nextLevel = Levels[NextLevelId()];
			// The cost is the number of build seconds still remaining, truncated to an int. For
			// example, with a BuildTime of 600 and 200 seconds elapsed, the cost is 400.
			var cost = (int)(nextLevel.BuildTime - (TimeValue.GetUnixTimeDouble() -  Ts));
			nextLevel.PriceBuilder.Pay(cost);
			Event.Call(BuildingEvent.upgrade_accelerated, this, new BuildingParams(Cells, Level, Level), _user);
			// Backdates Ts so that the elapsed time equals BuildTime, which makes
			// CheckIsUnderConstruction false from this point on.
			Ts = TimeValue.GetUnixTimeDouble() - nextLevel.BuildTime;
		}

		public void UpgradeInstant() {
			var oldLevel = Level;

			// The old level's storage effect is paid before the id changes, because Level reads
			// _currentLevelId.
			Level.StorageEffectPrice.Pay();

			var levelId = "0";
			if (_currentLevelId != string.Empty) {
				// Ids are treated as integers, so "2" becomes "3".
				var newId = int.Parse(_currentLevelId) + 1;
				levelId = newId.ToString();
			}
			_currentLevelId = levelId;
			// Once the id has advanced, Level refers to the new level, so the instant price and
			// the storage reward belong to it.
			Level.PriceInstant.Pay();
			Level.StorageEffectReward.Award();

			DynamicRenewableResource.SetLevel(_currentLevelId, TimeValue.GetUnixTime());
			Event.Call(BuildingEvent.upgrade_instant, this, new BuildingParams(Cells, oldLevel, Level), _user);
		}

		public void Buy() {
			var levelId = "0";
			if (_currentLevelId != string.Empty) {
				var newId = int.Parse(_currentLevelId) + 1;
				levelId = newId.ToString();
			}
			// Buy targets the next level. On a building with no level yet, that is "0", the same
			// level that Level already reports.
			var level = Levels[levelId];
			level.Price.Pay();
			level.DefenceEffectPrice.Pay();
			Ts = TimeValue.GetUnixTimeDouble();
			_underConstruction = true;
			// The payload pairs the current level with the level being bought.
			Event.Call(BuildingEvent.buy, this, new BuildingParams(Cells, Level, level), _user);
		}

		public void Upgrade() {
			var levelId = "0";
			if (_currentLevelId != string.Empty) {
				var newId = int.Parse(_currentLevelId) + 1;
				levelId = newId.ToString();
			}
			var level = Levels[levelId];
			// Unlike Buy, Upgrade pays only the level price and not the defence effect price.
			level.Price.Pay();
			Ts = TimeValue.GetUnixTimeDouble();
			_underConstruction = true;
			Event.Call(BuildingEvent.upgrade_started, this, new BuildingParams(Cells, Level, level), _user);
		}

		public void Complete() {
			var oldLevel = Level;
			// With a completed level, its storage effect is paid and its defence effect is
			// returned. Without one, the defence effect of level "0" is awarded instead.
			if (_currentLevelId != string.Empty) {
				Level.StorageEffectPrice.Pay();
				oldLevel.DefenceEffectReward.Award();
			} else {
				((Level) Levels.GetChild("0")).DefenceEffectReward.Award();
			}
			var levelId = _currentLevelId == string.Empty ? "0" : (int.Parse(_currentLevelId) + 1).ToString();
			_currentLevelId = levelId;
			// From here on, Level is the newly reached level, whose rewards are awarded and whose
			// defence price is paid.
			Level.StorageEffectReward.Award();
			Level.Reward.Award();
			Level.DefenceEffectPrice.Pay();
			// The resource restarts from the moment construction finished, Ts plus BuildTime, and
			// not from now.
			DynamicRenewableResource.SetLevel(_currentLevelId, Ts + Level.BuildTime);
			_underConstruction = false;
			Event.Call(BuildingEvent.upgrade_completed, this, new BuildingParams(Cells, oldLevel, Level), _user);
		}

		public string NextLevelId() {
			// Returns null when the next numeric id has no level, which means the building is at
			// its last level.
			var levelId = _currentLevelId != string.Empty ? (int.Parse(_currentLevelId) + 1).ToString() : "0";
			if (!CheckUpgrade(levelId))
				levelId = null;
			return levelId;
		}

		public bool CheckUpgrade(string levelId) {
			return Levels.Exist(levelId);
		}

		public bool CheckIsUnderConstruction() {
			// Uses a strict comparison. When the elapsed time exactly equals BuildTime, both this
			// and CheckAlmostCompleted are false.
			return _underConstruction && TimeValue.GetUnixTimeDouble() - Ts < Levels[NextLevelId()].BuildTime;
		}

		public bool CheckAlmostCompleted() {
			return _underConstruction && TimeValue.GetUnixTimeDouble() - Ts > Levels[NextLevelId()].BuildTime;
		}

		public bool CheckCompleted() {
			// Also true when the building is not under construction at all.
			return !CheckAlmostCompleted() && !CheckIsUnderConstruction();
		}
	}
}
