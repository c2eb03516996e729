/*
 * A single PvE battle. Score, attempts and bought sales are read from the init data, and limits,
 * star thresholds, sales and complexity options from the description. Initialization builds the
 * prices, requirement and rewards, so it has to run before Start, Fail or Complete. Start picks a
 * complexity from the attempt count and raises Started. Complete updates the best score, pays
 * stars for newly reached thresholds and raises Completed, which CurrentBattle and the
 * associations listen to.
 */
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.core.factories;
using assets.framework.core.events;
using assets.framework.models.prices;
using assets.framework.models.randoms;
using assets.framework.models.requirement;
using assets.framework.models.rewards;
using assets.framework.models.rewards.results;
using assets.framework.models.users;
using System.Collections.Generic;

namespace Assets.framework.models.pve_maps.zones.battles
{
	public class PveBattle : LazyModel
	{
		public BattleEvent BattleEvent;
		public IReward Reward { get; private set; }
		public IReward ComplexityReward { get; private set; }
		public SetAmountReward StarsReward { get; private set; }
		public IRequirement Requirement;
		public IPrice FailPrice;
		public IPrice StartPrice;
		public IList<int> Stars { get; private set; }
		/// <summary>
		/// Score from the most recent Complete, kept separate from the best Score.
		/// </summary>
		public int NewScore { get; private set; }
		public int Score { get; private set; }
		public BattleComplexityOptions BattleComplexityOptions
		{
			get { return GetChild("complexity") as BattleComplexityOptions; }
		}

		/// <summary>
		/// Counts starts modulo _maxAttempts+1 and selects the complexity option whose range
		/// contains it.
		/// </summary>
		public int Attempts { get; protected set; }
		protected string _complexityId;
		protected readonly int _maxAttempts;
		protected readonly Random _random;
		public List<string> BoughtSales;
		/// <summary>
		/// Raw "sales" node; the keys are attempt counts as strings, matched by
		/// CurrentBattleSaleRequirement.
		/// </summary>
		public Dictionary <string, object> AvailableSales;

		public PveBattle(string id, RawNode descrNode, RawNode initNode, BattleEvent battleEvent, IUser user, Random random)
			: base(id, descrNode, initNode, battleEvent, user)
		{
			BattleEvent = battleEvent;
			Score = initNode.GetInt("score", 0);
			Attempts = initNode.GetInt("attempts", 0);
			_maxAttempts = descrNode.GetInt("max_attempts", 0);
			Stars = descrNode.GetIntArray("stars");
			BoughtSales = new List<string>(initNode.GetStringArray("bought_sales"));
			AvailableSales =  descrNode.GetNode("sales").Dictionary;
			AddChild("complexity", () => new BattleComplexityOptions("complexity",
				_descrNode.GetNode("complexity"), _initNode.GetNode("complexity"), BattleEvent, _user));
			_random = random;
		}

		public override void Initialization()
		{
			FailPrice = FactoryManager.Instance.Build<Price>(_descrNode.GetNode("fail_price"), _user);
			StartPrice = FactoryManager.Instance.Build<Price>(_descrNode.GetNode("start_price"), _user);
			Requirement = FactoryManager.Instance.Build<Requirement>(_descrNode.GetNode("requirement"), _user);
			Reward = FactoryManager.Instance.Build<Reward>(_descrNode.GetNode("reward"), _user);
			StarsReward = FactoryManager.Instance.Build<SetAmountReward>(_descrNode.GetNode("stars_reward"), _user);
			ComplexityReward = FactoryManager.Instance.Build<Reward>(_descrNode.GetNode("complexity_reward"), _user);
		}

		/// <summary>
		/// Example with _maxAttempts 3: Attempts 3 becomes 4 and then wraps to 0. If no option
		/// range contains the new count, GetComplexity returns null and this line throws.
		/// </summary>
		public virtual void Start()
		{
			Attempts++;
			if (Attempts > _maxAttempts)
			{
				Attempts = 0;
			}

			_complexityId = GetComplexity(Attempts).ComplexityId;
			_random.GetInt(0, true);
			// The start price is paid only if it can be afforded; Started is raised either way.
			if (StartPrice.Check())
			{
				StartPrice.Pay();
			}

			Event.Call(BattleEvent.Started, this, new StartBattleParams(_complexityId), _user);
		}

		/// <summary>
		/// Returns the first option, in collection order, whose inclusive range contains attempts.
		/// Example: ranges [0,1] and [2,5] with attempts 2 give the second. Returns null when no
		/// range matches.
		/// </summary>
		protected BattleComplexityOption GetComplexity(int attempts)
		{
			foreach (var con in BattleComplexityOptions)
			{
				var complexityOption = con.Value;
				if (complexityOption.Range[0] <= attempts && complexityOption.Range[1] >= attempts)
				{
					return complexityOption;
				}
			}
			return null;
		}

		public virtual void Fail(int fuuuFactor, int seed)
		{
			// As in Start, an unaffordable price is skipped rather than blocking the Failed event.
			if (FailPrice.Check())
			{
				FailPrice.Pay();
			}

			Event.Call(BattleEvent.Failed, this, new FailBattleParams(fuuuFactor, seed), _user);
		}

		public virtual void Complete(int score, Assets.game.views.Widgets.UiPvpResourceView.CrushedBuildings rewards, string replay, bool result)
		{
			NewScore = score;

			IRewardResult rewardResult = Reward.Award();
			// The old score is captured before Score is raised, so the star count and event
			// payload compare the previous best against the new one.
			int oldScore = Score;
			if (oldScore < NewScore)
			{
				Score = NewScore;
			}
			// The stars reward amount is set fresh on every completion, so a score that is not an
			// improvement awards zero.
			StarsReward.SetAmount(GetStarsNumber(oldScore, NewScore));
			StarsReward.Award();

			Event.Call(BattleEvent.Completed, this, new CompleteBattleParams(oldScore, Score, _complexityId, rewardResult, _random), _user);
		}

		/// <summary>
		/// Jumps Attempts to the lower bound of the named option, so the next Start, which
		/// increments first, begins one above it.
		/// </summary>
		public void SetAttemptsByStory(string optionId)
		{
			var battleComplexityOption = BattleComplexityOptions[optionId];
			Attempts = battleComplexityOption.Range[0];
		}

		public void SetComlexityId(string complexityId)
		{
			_complexityId = complexityId;
		}

		/// <summary>
		/// Counts the star thresholds reached by newScore but not by oldScore. Example: stars [100,
		/// 200, 300], old 150 and new 320 give 0+1+1 = 2. Returns 0 when newScore does not beat
		/// oldScore.
		/// </summary>
		public int GetStarsNumber(int oldScore, int newScore)
		{
			int result = 0;
			if (newScore <= oldScore) return result;

			for (int i = 0; i < Stars.Count; i++)
			{
				int star = Stars[i];
				if (oldScore >= star)
				{
					--result;
				}

				if (newScore >= star)
				{
					++result;
				}
			}
			return result;
		}
	}
}
