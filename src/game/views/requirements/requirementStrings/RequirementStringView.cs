/*
 * Base for requirement text views, which are built through the factory by requirement id.
 * Subclasses set the texts and the end time through Init or the protected setters.
 */
using System.Collections.Generic;
using Assets.game.stateManager;
using assets.framework.core.factories;
using assets.framework.models.requirement;

namespace Assets.game.views.requirements.requirementStrings
{
	public class RequirementStringView
	{
		protected StateManager StateManager;

		public RequirementStringView(StateManager stateManager, IRequirement requirement)
		{
			// A Drawable of -1 is the value that And and Or views skip and that the Not view
			// passes through unchanged.
			Drawable = -1;
			StateManager = stateManager;
			RequirementStrings = new List<RequirementStringView>();
			TsEnd = !requirement.Check() ? 0 : long.MaxValue;
		}

		public string RequirementString { get; private set; }

		public string RequirementShortString { get; private set; }

		public string RequirementRichTextString { get; private set; }

		public List<RequirementStringView> RequirementStrings { get; protected set; }

		public int Drawable { get; protected set; }

		public long TsEnd { get; protected set; }

	    /// <summary>
	    /// Init replaces all four values together, so omitted arguments reset the short and rich
	    /// strings to null and TsEnd to 0.
	    /// </summary>
	    protected void Init(string requirementString, string requirementShortString = null, string requirementRichTextString = null, long ts = 0)
		{
			RequirementRichTextString = requirementRichTextString;
			RequirementString = requirementString;
			RequirementShortString = requirementShortString;
			TsEnd = ts;
		}	 
	}
}
