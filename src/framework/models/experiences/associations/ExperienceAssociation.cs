/*
 * Quest association that completes once a user's experience reaches a target. The constructor
 * resolves the Experience from the "path" node. Attach completes at once if Check already passes;
 * otherwise it listens to changed, and each change rechecks. Progress is shown in one-based levels
 * for both the current amount and the inherited target Amount.
 */
using assets.framework.core.events;
using assets.framework.core.models;
using assets.framework.core.repositories;
using Assets.framework.models.quests.triggers.associations;
using assets.framework.models.users;

namespace Assets.framework.models.experiences.associations
{
    public class ExperienceAssociation : NumberedAssociation
    {
        private readonly Experience _experience;

        public ExperienceAssociation ( RawNode descrNode,
            AssociationEvent associationEvent,
            IUser user )
            : base ( descrNode, associationEvent, user )
        {
			 assets.framework.models.paths.Path path = assets.framework.models.paths.Path.Create ( user, descrNode.GetNode ( "path", '/' ),
			                                      ( assets.framework.models.randoms.Randoms ) user.GetChild ( "randoms" ) );
			
            _experience = path.PathResult.GetResult<Experience>();
        }

		public override void Attach()
		{
			// Completing without subscribing means no handler is attached when the target is
			// already met.
			if ( Check() )
			{
				Complete();
				
				return;
			}
			
			_experience.Event.Attach(_experience.ExperienceEvent.changed, OnExperienceChanged, "*ExperienceAssociation -> Attach" );
		}

		public override void Detach()
		{
			_experience.Event.Detach(_experience.ExperienceEvent.changed, OnExperienceChanged);
		}
		
		private void OnExperienceChanged(CoreParams cp, IModelParams param)
		{
			if ( Check() )
			{
				Complete();
			}
		}

		public override int CurrentValue()
		{
			// Adding 1 turns the function's zero-based level into a one-based number, so level
			// index 2 shows as 3.
			return _experience.ExperienceFunction.Level(_experience.Amount) + 1;
		}
		
		public override int TargetValue()
		{
			return _experience.ExperienceFunction.Level ( Amount ) + 1;
		}
    }
}
