using System.Collections.Generic;

namespace Assets.AssetLib.VPlayer
{
	/// <summary>
	/// A preset: the weighed properties in the order they were added.
	/// </summary>
	public class VpStrategy : List<VpProperty>
	{
		/// <summary>
		/// Reads a saved preset, a list of property objects; null gives an empty preset.
		/// </summary>
		public VpStrategy(object data)
		{
			var items = data as List<object>;
			if (items == null) {return;}
			foreach (var item in items)
			{
				Add(new VpProperty(item));
			}
		}

		public bool ContainsProperty(string id)
		{
			return Exists(property => property.Id == id);
		}
	}
}
