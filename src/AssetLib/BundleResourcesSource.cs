/*
 * Serves assets synchronously from Resources under MainPath, so code written for bundles works
 * without any download: path "ui/", name "icon" and extension "prefab" give
 * "Assets/Bundles/!Resources/ui/icon.prefab". LoadBundle reports Name at once and ignores a null
 * callback.
 */
using System;
using assets.framework.core.repositories;
using Assets.game.logger;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.AssetLib
{
	public class BundleResourcesSource : AssetSource
	{
		private const string MainPath = "Assets/Bundles/!Resources/";

		public BundleResourcesSource(RawNode initNode):base(initNode)
		{
		}

		public override UnityEngine.Object LoadAsset(string assetName, string assetPath, string extension, System.Type type, Action<Object> onLoad)
		{
			var asset = Resources.Load(MainPath + assetPath + assetName + "." + extension, type);
			Progress = 1;
			onLoad(asset);
			return asset;
		}

		public override void LoadAssetAsync(string assetName, string assetPath, string extension, Type type, Action<Object> onLoad)
		{
			var asset = Resources.Load(MainPath + assetPath + assetName + "." + extension, type);
			onLoad(asset);
		}

		public override void LoadBundle(Action<string> onLoad)
		{
			if (onLoad == null) return;
			onLoad(Name);
		}
	}
}
