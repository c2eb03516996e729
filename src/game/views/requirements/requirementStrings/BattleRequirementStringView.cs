/*
 * Builds the text for a battle-completion requirement. It resolves the zone and battle from the
 * requirement's path, finds the battle's view on map "0", and inserts the title into two localized
 * format strings.
 */
using Assets.game.modelsView.pve_maps;
using Assets.game.modelsView.pve_maps.zones.battles;
using Assets.game.stateManager;
using Assets.framework.models.pve_maps.zones;
using Assets.framework.models.pve_maps.zones.battles;
using assets.framework.models.requirement;

namespace Assets.game.views.requirements.requirementStrings
{
	public class BattleRequirementStringView : RequirementStringView
	{
		public BattleRequirementStringView(StateManager stateManager, IRequirement requirement)
			: base(stateManager, requirement)
		{
			BattleCompleteRequirement data = (BattleCompleteRequirement) requirement;
			Zone zone = data.Path.PathResult.GetObject<Zone>();
			PveBattle pveBattle = data.Path.PathResult.GetResult<PveBattle>();
			BattleView battleView = stateManager.Views.PveMapsView["0"].Match3Zones[zone.Id].BattlesView[pveBattle.Id];

			string str = string.Format(Localization.Get("battle_requirement_string_view"), battleView.Title);
			string richStr = string.Format(Localization.Get("battle_requirement_richtext_string_view"), battleView.Title);

			// An unmet requirement gives TsEnd 0 and a met one gives long.MaxValue. The plain
			// string is also passed as the short string.
			var ts = !requirement.Check() ? 0 : long.MaxValue;
			Init(str, str, richStr, ts);
		}
	}
}
