using System.Collections.Generic;
using assets.framework.core.repositories;

namespace Assets.AssetLib.VPlayer
{
	/// <summary>
	/// One property of a preset: its id, its weight and its parameters, such as "element".
	/// </summary>
	public class VpProperty
	{
		public string Id;
		public int Weight;
		public readonly Dictionary<string, object> Params = new Dictionary<string, object>();

		/// <summary>
		/// Reads a saved property object with "id", "weight" and "params"; null gives an empty one.
		/// </summary>
		public VpProperty(object data)
		{
			if (data == null) {return;}
			var node = new RawNode(data);
			Id = node.GetString("id", string.Empty);
			Weight = node.GetInt("weight", 0);
			foreach (var param in node.GetNode("params").Dictionary)
			{
				Params[param.Key] = param.Value;
			}
		}

		public T GetParam<T>(string key)
		{
			object value;
			return Params.TryGetValue(key, out value) ? (T) value : default(T);
		}
	}
}
