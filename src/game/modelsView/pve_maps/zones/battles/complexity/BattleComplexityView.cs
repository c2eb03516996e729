/*
 * Reads a battle difficulty description from a RawNode in one of two exclusive forms. If the node
 * has a "dynamic" key, only IsDynamic, DynamicComplexityType and DynamicComplexityIds are filled,
 * and every numeric setting stays 0. Otherwise each numeric setting is read from its key and
 * IsDynamic stays false. A missing key gives 0, except the two start-help combination counts,
 * which give 1. Luck, HinderColorsCount, HelpColorsCount and BuildingHelpOnStart are set only
 * here; the other numeric settings have public setters and can be changed after construction.
 */
using assets.framework.core.repositories;
using System.Collections.Generic;

namespace Assets.game.modelsView.pve_maps.zones.battles.complexity
{
    public class BattleComplexityView : ModelView
	{
		public bool IsDynamic { get; private set; }
		public string DynamicComplexityType { get; private set; }
		/// <summary>
		/// A public field created empty at construction, so it is never null even for a non-dynamic
		/// description; it stays empty unless the "dynamic" branch fills it.
		/// </summary>
		public Dictionary<int, string> DynamicComplexityIds = new Dictionary<int, string>();

		public int Luck { get; private set; }
		public int Step { get; set; }
		public int WeightStep { get; set; }
		public int WeightIteration { get; set; }
		public int CountColor { get; set; }
		public int CountStepChange { get; set; }

		public int OverChainsCountHelp { get; set; }
		public int OverCountChainsHelp { get; set; }

		public int RareHelpWeight { get; set; }
		public int RareHelpCountChainsHelp { get; set; }

		public int SimpleHelpWeight { get; set; }
		public int SimpleHelpCountChainsHelp { get; set; }

		public int WithoutHelpWeight { get; set; }

		public int HelpOnStartEnabled { get; set; }
		public int HelpEnabled { get; set; }

		public int HinderingEnabled { get; set; }
		public int HinderingChance { get; set; }
		public int HinderTargets { get; set; }
		public int HinderOnStartEnabled { get; set; }
		public int HinderColorsCount { get; private set; }
		public int HelpColorsCount { get; private set; }

		public int PercentTaskComplete { get; set; }
		public int PercentLastSteps { get; set; }
		public int PercentBuildingInStart { get; set; }
		public int StartHelpMinCombinationCount { get; set; }
		public int StartHelpMaxCombinationCount { get; set; }
		public int StartCountElements { get; set; }
		public int BuildingHelpOnStart { get; private set; }
		public int IsNeedRemoveBigChain { get; set; }
		public int LengthBigChainAfter { get; set; }
		public int LengthBigChain { get; set; }

		public BattleComplexityView(RawNode descrNode)
			: base (descrNode)
		{
			// Only the presence of the key is tested, so a "dynamic" entry selects this branch
			// whatever it contains, and none of the settings below are read.
			if (descrNode.CheckKey("dynamic"))
			{
				IsDynamic = true;
				// The literal is the fallback when the node has no "dynamic_type" key.
				DynamicComplexityType = descrNode.GetString("dynamic_type", "fuuu");
				var dict = descrNode.GetNode("dynamic", '/').Dictionary;
				foreach (var elem in dict)
				{
					// Each key of the "dynamic" node must be integer text: for example, "3"
					// becomes 3, while a non-numeric key makes Convert.ToInt32 throw and ends
					// construction.
					var key = System.Convert.ToInt32(elem.Key);
					// Assigning through the indexer means two keys that parse to the same number,
					// such as "3" and "03", do not throw; whichever comes later in the enumeration
					// wins.
					DynamicComplexityIds[key] = elem.Value.ToString();
				}
			}
			else
			{
				// Each key string must match the data exactly; if a key is absent, its value
				// silently becomes the default given here and no error is reported.
				Luck = descrNode.GetInt("luck", 0);

				Step = descrNode.GetInt("step", 0);
				WeightStep = descrNode.GetInt("weight_step", 0);
				WeightIteration = descrNode.GetInt("weight_iteration", 0);
				CountColor = descrNode.GetInt("count_color", 0);
				CountStepChange = descrNode.GetInt("count_step_change", 0);

				OverChainsCountHelp = descrNode.GetInt("over_chains_count_help", 0);
				OverCountChainsHelp = descrNode.GetInt("over_count_chains_help", 0);

				RareHelpWeight = descrNode.GetInt("rare_help_weight", 0);
				RareHelpCountChainsHelp = descrNode.GetInt("rare_help_count_chains_help", 0);

				SimpleHelpWeight = descrNode.GetInt("simple_help_weight", 0);
				SimpleHelpCountChainsHelp = descrNode.GetInt("simple_help_count_chains_help", 0);

				WithoutHelpWeight = descrNode.GetInt("without_help_weight", 0);

				HelpOnStartEnabled = descrNode.GetInt("help_on_start_enabled", 0);
				HelpEnabled = descrNode.GetInt("help_enabled", 0);

				HinderingEnabled = descrNode.GetInt("hindering_enabled", 0);
				HinderingChance = descrNode.GetInt("hindering_chance", 0);
				HinderTargets = descrNode.GetInt("hindering_targets", 0);
				HinderOnStartEnabled = descrNode.GetInt("hinder_on_start_enabled", 0);
				HinderColorsCount = descrNode.GetInt("hinder_colors_count", 0);
				HelpColorsCount = descrNode.GetInt("help_colors_count", 0);

				PercentTaskComplete = descrNode.GetInt("percent_task_complete", 0);
				PercentLastSteps = descrNode.GetInt("percent_last_steps", 0);
				PercentBuildingInStart = descrNode.GetInt("percent_building_in_start", 0);
				// These two default to 1 rather than 0, so a description without them still reads
				// a combination count of 1 for both the minimum and the maximum.
				StartHelpMinCombinationCount = descrNode.GetInt("min_start_help_combination_count", 1);
				StartHelpMaxCombinationCount = descrNode.GetInt("max_start_help_combination_count", 1);
				StartCountElements = descrNode.GetInt("start_count_elements_pvp", 0);
				BuildingHelpOnStart = descrNode.GetInt("building_help_on_start", 0);
				IsNeedRemoveBigChain = descrNode.GetInt("remove_big_chain", 0);
				LengthBigChainAfter = descrNode.GetInt("after_lenght_big_chain", 0);
				LengthBigChain = descrNode.GetInt("lenght_big_chain", 0);
			}
		}
	}
}
