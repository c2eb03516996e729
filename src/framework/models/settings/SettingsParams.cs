/*
 * Event params that carry the settings snapshot published with the Changed event.
 */
using System.Collections.Generic;
using assets.framework.core.events;

namespace Assets.framework.models.settings
{
	public class SettingsParams : IModelParams
	{
		public Dictionary<string, object> SettingsSnapshot { get; private set; }

		public SettingsParams(Dictionary<string, object> settingsSnapshot)
		{
			SettingsSnapshot = settingsSnapshot;
		}
	}
}
