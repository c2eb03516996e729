/*
 * Builds the text for a requirement satisfied by any one of its children. When it fails, the texts
 * of unmet, drawable children are joined with commas and those child views are kept in
 * RequirementStrings. When it passes, no text is made and TsEnd is the latest end time among the
 * met children.
 */
using System.Collections.Generic;
using Assets.game.stateManager;
using assets.framework.core.factories;
using assets.framework.models.requirement;

namespace Assets.game.views.requirements.requirementStrings
{
	public class OrRequirementStringView : RequirementStringView
	{
		public OrRequirementStringView(StateManager stateManager, IRequirement requirement)
			: base(stateManager, requirement)
		{
			CompositeRequirement data = (CompositeRequirement) requirement;
			string str = string.Empty;
			string shortStr = string.Empty;
			string richStr = string.Empty;
			
			RequirementStrings = new List<RequirementStringView>();

		    if (!data.Check())
		    {
		        foreach (Requirement req in data.Requirements)
				{
					var view = (RequirementStringView)FactoryManager.Instance.Build<StateManager, Requirement>(typeof(RequirementStringView), req.Id(),
						stateManager, req);

					// Any child Drawable other than -1 and 0 replaces this view's Drawable, so the
					// last such child wins.
					Drawable = view.Drawable != -1 ? (view.Drawable != 0 ? view.Drawable : Drawable) : Drawable;
					// Met children and children hidden with Drawable 0 add nothing to the text or
					// the list.
					if (req.Check() || view.Drawable == 0)
		                continue;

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

		        // A failed requirement of this kind always reports TsEnd 0.
		        Init(str, shortStr, richStr, 0);
		    }
		    else
		    {
                // Starts at 0 and keeps the maximum, so met children ending at 300 and 500 give
                // 500.
                long ts = 0;
                foreach (Requirement req in data.Requirements)
		        {
		            var view = (RequirementStringView) FactoryManager.Instance.Build<StateManager, Requirement>(typeof (RequirementStringView), req.Id(),
		                stateManager, req);

                    if (req.Check())
                    {
                        if (view.TsEnd > ts)
                            ts = view.TsEnd; 
                    }
		        }

                Init(string.Empty, string.Empty, string.Empty, ts);
		    }
		}
	}
}
