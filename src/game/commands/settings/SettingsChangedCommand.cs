/*
 * Serializes the settings snapshot from SettingsParams to a JSON string with fastJSON and sends it
 * under the single key data; no analytics event is reported.
 */
using System.Collections.Generic;
using assets.framework.core.events;
using Assets.framework.models.settings;

namespace Assets.game.commands.settings
{
    public class SettingsChangedCommand : assets.framework.commands.ICommand
    {
        public Dictionary<string, object> Value { get; private set; }
        
        public SettingsChangedCommand(CoreParams cp, IModelParams modelParams)
        {
            var settingsParams = (SettingsParams) modelParams;
            
            Value = new Dictionary<string, object>
            {
                {"data", fastJSON.JSON.Instance.ToJSON(settingsParams.SettingsSnapshot)},
            };
        }
    }
}
