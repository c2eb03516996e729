/*
 * Serves assets synchronously through Resources.Load with assetPath plus assetName, ignoring
 * extension, so "ui/" and "icon" load "ui/icon". Only LoadAsset sets Progress to 1, and LoadBundle
 * reports Name at once unless the callback is null.
 */
using System;
using assets.framework.core.repositories;
using Assets.game.logger;
using UnityEngine;

namespace Assets.AssetLib
{
    public class ResourcesSource : AssetSource
    {
		public ResourcesSource(RawNode initNode) : base(initNode)
        {
        }

        public override UnityEngine.Object LoadAsset(string assetName, string assetPath, string extension, Type type, Action<UnityEngine.Object> onLoad)
        {
            var asset = Resources.Load(assetPath + assetName, type);
			Progress = 1;
            onLoad(asset);
            return asset;
        }

		public override void LoadAssetAsync(string assetName, string assetPath, string extension, Type type, Action<UnityEngine.Object> onLoad)
		{
			var asset =Resources.Load(assetPath + assetName, type);
			onLoad(asset);
		}

		public override void LoadBundle(Action<string> onLoad)
		{
			if (onLoad == null) return;
			onLoad(Name);
		}
    }
}
