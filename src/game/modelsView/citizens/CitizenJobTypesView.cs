/*
 * Reads citizen job types as ordered step lists. CitizenJobTypesView walks every top-level key of
 * its node and builds one CitizenJobTypeStepsView for each. Each of those reads its "steps" array
 * into CitizenJobTypeStepViews in array order, naming a job step, a destination and a skin. Both
 * collections also pass their node to the ModelsViews base.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;

namespace Assets.game.modelsView.citizens
{
	public class CitizenJobTypeStepView : ModelView
	{
		public string Step	{ get; private set; }
		public string Destination	{ get; private set; }
		public string Skin	{ get; private set; }

		#region =========== Init ====================
        public CitizenJobTypeStepView(RawNode node) : base(node)
		{
			// Stored as a string key, apparently to match a job step or destination by id.
			Step = node.GetString("job_step", string.Empty);
			Destination = node.GetString("destination", string.Empty);
			Skin = node.GetString("skin", string.Empty);
		}
		#endregion
	}

	public class CitizenJobTypeStepsView : ModelsViews<CitizenJobTypeStepView>
	{
		public IList<CitizenJobTypeStepView> Steps { get; private set; }

		#region =========== Init ====================
        /// <summary>
        /// Steps follow the order of the "steps" array; each raw element is wrapped in a new
        /// RawNode before parsing.
        /// </summary>
        public CitizenJobTypeStepsView(RawNode dictionaryRawNode) : base(dictionaryRawNode)
		{
			Steps = new List<CitizenJobTypeStepView>();
			foreach (var step in dictionaryRawNode.GetNode("steps", '/').Array)
				Steps.Add(new CitizenJobTypeStepView(new RawNode(step)));
		}
		#endregion
	}

	public class CitizenJobTypesView : ModelsViews<CitizenJobTypeStepsView>
	{
		public Dictionary<string, CitizenJobTypeStepsView> Steps { get; private set; }

		#region =========== Init ====================
        /// <summary>
        /// Keys of Steps are the top-level keys of the node, so each job type id maps to its
        /// ordered steps.
        /// </summary>
        public CitizenJobTypesView(RawNode dictionaryRawNode) : base(dictionaryRawNode)
		{
			Steps = new Dictionary<string, CitizenJobTypeStepsView>();
			foreach (var keyValuePair in dictionaryRawNode.Dictionary)
				Steps.Add(keyValuePair.Key, new CitizenJobTypeStepsView(new RawNode(keyValuePair.Value)));
		}
		#endregion
	}
}
