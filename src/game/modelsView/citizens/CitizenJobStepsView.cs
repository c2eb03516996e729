/*
 * Reads citizen job steps. Each step gives the animation state at its start and at the
 * destination, a move speed, the distance that counts as arriving, and a wait time after arriving.
 * CitizensView fills the collection from "job_steps".
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.citizens
{
	public class CitizenJobStepView : ModelView
	{
		public string InitAnimationState 	{ get; private set; }
		public string OnDestAnimationState 	{ get; private set; }
		public float MoveSpeed	{ get; private set; }
		public float TargetReachedDistance	{ get; private set; }
		public float TargetReachedWaitTime	{ get; private set; }

		#region =========== Init ====================
        public CitizenJobStepView(RawNode node) : base(node)
		{
			InitAnimationState = node.GetString("init_animation_state", string.Empty);
			OnDestAnimationState = node.GetString("on_dest_animation_state", string.Empty);
			// All three numbers default to 0 when their keys are missing.
			MoveSpeed = node.GetFloat("move_speed", 0);
			TargetReachedDistance = node.GetFloat("target_reached_distance", 0);
			TargetReachedWaitTime = node.GetFloat("target_reached_wait_time", 0);
		}
		#endregion
	}

	public class CitizenJobStepsView : ModelsViews<CitizenJobStepView>
	{
		#region =========== Init ====================
        public CitizenJobStepsView(RawNode dictionaryRawNode) : base(dictionaryRawNode)
        {}
		#endregion
	}
}
