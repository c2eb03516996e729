/*
 * Builds the text for a requirement that needs all of its children. Each child gets its own view
 * from the factory. The texts of unmet children are joined with commas into the full, short and
 * rich strings, and those child views are kept in RequirementStrings.
 */
using System.Collections.Generic;
using Assets.game.stateManager;
using assets.framework.core.factories;
using assets.framework.models.requirement;

namespace Assets.game.views.requirements.requirementStrings
{
	public class AndRequirementStringView : RequirementStringView
	{
		public AndRequirementStringView(StateManager stateManager, IRequirement requirement)
			: base(stateManager, requirement)
		{
			CompositeRequirement data = (CompositeRequirement) requirement;
			string str = string.Empty; 
			string shortStr = string.Empty;
			string richStr = string.Empty;
			
			RequirementStrings = new List<RequirementStringView>();

			// TsEnd ends as the earliest TsEnd among met children, or 0 once any child is unmet;
			// for example, met children ending at 500 and 300 give 300.
			long ts = long.MaxValue;

			foreach (Requirement req in data.Requirements)
			{
			    var view = (RequirementStringView) FactoryManager.Instance.Build<StateManager, Requirement>(typeof (RequirementStringView), req.Id(),
					stateManager, req);

			    // A child whose Drawable is 0 sets this view's Drawable to 0; a child with -1 or
			    // any other value leaves it unchanged.
			    Drawable = view.Drawable != -1 ? (view.Drawable != 0 ? Drawable : view.Drawable) : Drawable;

			    if (req.Check())
			    {
			        if (view.TsEnd < ts)
			            ts = view.TsEnd;
			    }
			    else
			    {
			        ts = 0;

			        if (!string.IsNullOrEmpty(str) && !string.IsNullOrEmpty(view.RequirementString))
			            str += ", ";

                    if (!string.IsNullOrEmpty(shortStr) && !string.IsNullOrEmpty(view.RequirementShortString))
                        shortStr += ", ";

					if (!string.IsNullOrEmpty(richStr) && !string.IsNullOrEmpty(view.RequirementRichTextString))
						richStr += ", ";

			        str += view.RequirementString;
			        shortStr += view.RequirementShortString;
					richStr += view.RequirementRichTextString;
			        RequirementStrings.Add(view);
			    }
			}

			// If any child hid itself, the collected child list and the plain and short strings
			// are cleared; richStr is not cleared here.
			if (Drawable == 0)
			{
				RequirementStrings.Clear();
				str = string.Empty;
				shortStr = string.Empty;
			}

		    Init(str, shortStr, richStr, ts);
		}
	}
}
