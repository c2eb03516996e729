/*
 * Fills Strategies from a single PlayerPrefs string when the class is constructed, and writes it
 * back only when Save is called. Each saved preset is a list of property objects holding id,
 * weight and params, and the constructor passes each saved value to VpStrategy to rebuild it.
 */
using System.Collections.Generic;
using Assets.AssetLib.VPlayer;
using fastJSON;
using UnityEngine;

namespace Assets.game.match3.model.enums
{
    /// <summary>
    /// The virtual player's presets by name, kept in PlayerPrefs as one JSON object.
    /// </summary>
    public class VpStrategies
    {
        private const string PrefsKey = "vp_strategies";

        public readonly Dictionary<string, VpStrategy> Strategies = new Dictionary<string, VpStrategy>();

        public VpStrategies()
        {
            var json = PlayerPrefs.GetString(PrefsKey, string.Empty);
            // An absent or empty pref leaves Strategies empty, and so does JSON whose top level is
            // not an object.
            if (string.IsNullOrEmpty(json)) return;

            var saved = JSON.Instance.Parse(json) as Dictionary<string, object>;
            if (saved == null) return;

            foreach (var pair in saved)
            {
                Strategies[pair.Key] = new VpStrategy(pair.Value);
            }
        }

        public VpStrategy this[string id]
        {
            // Reading an unknown id throws KeyNotFoundException, while assigning adds a preset or
            // replaces the existing one.
            get { return Strategies[id]; }
            set { Strategies[id] = value; }
        }

        /// <summary>
        /// Changes made through the indexer or Strategies stay in memory until this call.
        /// PlayerPrefs.Save then writes them to disk.
        /// </summary>
        public void Save()
        {
            var data = new Dictionary<string, object>();
            foreach (var pair in Strategies)
            {
                var properties = new List<object>();
                foreach (var property in pair.Value)
                {
                    properties.Add(new Dictionary<string, object>
                    {
                        {"id", property.Id},
                        {"weight", property.Weight},
                        {"params", property.Params}
                    });
                }
                data[pair.Key] = properties;
            }

            PlayerPrefs.SetString(PrefsKey, JSON.Instance.ToJSON(data));
            PlayerPrefs.Save();
        }
    }
}
