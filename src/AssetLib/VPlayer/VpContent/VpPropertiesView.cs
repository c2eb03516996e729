/*
 * Keeps strategy property descriptors in a dictionary keyed by property id and exposes them
 * through a string indexer. The constructor builds the Properties.json path under the application
 * data folder before Load runs.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;
using vp = Assets.AssetLib.VPlayer.VpContent;

namespace Assets.AssetLib.VPlayer.VpContent
{
	public class VpPropertiesView
	{
		public readonly Dictionary<string, vp.PropertyView> Properties = new Dictionary<string, vp.PropertyView>();
		private readonly string _propertiesJSON;
				
		public VpPropertiesView()
		{
			_propertiesJSON = UnityEngine.Application.dataPath + "/AssetLib/VPlayer/Properties.json";
			Load();
		}

		/// <summary>
		/// Reading a missing key throws KeyNotFoundException; writing adds the key or replaces its
		/// value.
		/// </summary>
		public vp.PropertyView this[string key]
		{
			get { return Properties[key]; }
			set { Properties[key] = value; }
		}
		
		private void Load()
		{
		}

		private void AddProperty(string key, object value)
		{
			var json = new RawNode(value);
			Properties.Add(key, new vp.PropertyView
			{
				Id = key,
				Name = json.GetString("name", string.Empty),
				DefaultWeight = json.GetInt("default_weight", 0),
				IsSingle = json.GetBool("is_single", true),
				HasElementsList = json.GetBool("has_elements_list", false)
			});
		}
	}
}
