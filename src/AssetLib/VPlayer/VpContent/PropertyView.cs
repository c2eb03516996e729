/*
 * Descriptor of one strategy property: id, name, default weight, flags.
 */
namespace Assets.AssetLib.VPlayer.VpContent
{
	public class PropertyView
	{
		public string Id;
		public string Name;
		public int DefaultWeight;
		public bool IsSingle;
		public bool HasElementsList;
	}
}
