/*
 * Name and requested type of an asset whose load waits for its bundle.
 */
using System;

namespace Assets.AssetLib
{
	public class AssetType
	{
		public string Name;
		public Type Type;
	}
}
