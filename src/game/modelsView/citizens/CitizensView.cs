/*
 * Gathers all citizen config under one object. Each property wraps one subtree of the node in its
 * own collection: job steps, job types, animation triggers, skins and destinations.
 */
using UnityEngine;
using assets.framework.core.repositories;

namespace Assets.game.modelsView.citizens
{
	public class CitizensView : ModelView
	{
		public CitizenJobStepsView CitizenJobSteps	{ get; private set; }
		public CitizenJobTypesView CitizenJobTypes	{ get; private set; }
		public CitizenAnimationStateTriggersView AnimationStateTriggers	{ get; private set; }
		public CitizenSkinsView CitizenSkins	{ get; private set; }
		public CitizenDestinationsView CitizensDestinations	{ get; private set; }

		#region =========== Init ====================
        /// <summary>
        /// Each subtree is wrapped whether or not its key is present, so none of the five
        /// properties is left unassigned here.
        /// </summary>
        public CitizensView(RawNode node) : base(node)
		{
			CitizenJobSteps = new CitizenJobStepsView(node.GetNode("job_steps", '/'));
			CitizenJobTypes = new CitizenJobTypesView(node.GetNode("job_types", '/'));
			AnimationStateTriggers = new CitizenAnimationStateTriggersView(node.GetNode("animation_state_triggers", '/'));
			CitizenSkins = new CitizenSkinsView(node.GetNode("skins", '/'));
			CitizensDestinations = new CitizenDestinationsView(node.GetNode("destinations", '/'));
		}
		#endregion
	}
}
