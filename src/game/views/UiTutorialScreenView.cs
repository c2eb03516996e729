/*
 * Tutorial screen that adds any "resources" list from its parameters to the bundles loaded before
 * Init. On Init it fires OnObjectsInitialized, shows the vignette with a 0.1 fade and hides the
 * background sprite when "turnOffBackground" is true.
 */
using System.Collections.Generic;
using Assets.game.Components;
using UnityEngine;

namespace Assets.game.views
{
	public class UiTutorialScreenView : UiScreenView
	{
		public SpriteRenderer BackgroundSprite;
		private bool IsVignette;

		protected override List<string> GetResources()
		{
			var res = base.GetResources();
			if (Param.ContainsKey("resources"))
			{
				var list = (List<string>) Param["resources"];
				res.AddRange(list);
			}
			return res;
		}

		protected override void Init()
		{
			if (OnObjectsInitialized != null)
				OnObjectsInitialized();
			StateManager.Display.Vignette.ShowWithFadeVignette(OnVignetteHidden, 0.1f);
			if (Param.ContainsKey("turnOffBackground") && (bool) Param["turnOffBackground"])
				BackgroundSprite.enabled = false;
		}

		private void OnVignetteHidden()
		{
		}
	}
}
