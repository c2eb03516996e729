/*
 * Base view for reward results. Its constructor puts the view itself into RewardResults, so a
 * single result reads as a one-item list. Callers can therefore walk RewardResults for any result;
 * composite and wrapped subclasses replace this list.
 */
using Assets.game.stateManager;
using assets.framework.models.rewards.results;
using assets.framework.core.factories;
using System.Collections.Generic;

namespace Assets.game.views.rewards.results {
	public class RewardResultView {
		public RewardResultView() {
			this.RewardResults = new List<RewardResultView>();
			this.RewardResults.Add(this);
		}
		public List<RewardResultView> RewardResults { get; protected set; }
		public string                 Icon          { get; protected set; }
		public int                    Amount        { get; protected set; }
		public string                 BoosterId     { get; protected set; }
		/// <summary>
		/// Unlike the other properties, Hidden can also be set from outside the class.
		/// </summary>
		public bool                   Hidden        { get; set; }
	}
}
