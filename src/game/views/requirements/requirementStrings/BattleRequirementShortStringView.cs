/*
 * Produces the short text for a battle-completion requirement. The requirement's path gives the
 * zone and the battle, whose ids look up the battle's view on map "0". The battle title becomes
 * RequirementString as it is, without localization.
 */
using Assets.game.modelsView.pve_maps;
using Assets.game.modelsView.pve_maps.zones.battles;
using Assets.game.stateManager;
using Assets.framework.models.pve_maps.zones;
using Assets.framework.models.pve_maps.zones.battles;
using assets.framework.models.requirement;

namespace Assets.game.views.requirements.requirementStrings
{
	public class BattleRequirementShortStringView : RequirementShortStringView
	{
		public BattleRequirementShortStringView(StateManager stateManager, IRequirement requirement)
			: base(stateManager, requirement)
		{
			BattleCompleteRequirement data = (BattleCompleteRequirement) requirement;
			Zone zone = data.Path.PathResult.GetObject<Zone>();
			PveBattle pveBattle = data.Path.PathResult.GetResult<PveBattle>();
			BattleView battleView = stateManager.Views.PveMapsView["0"].Match3Zones[zone.Id].BattlesView[pveBattle.Id];

		    Init(battleView.Title);
		}
	}
}
