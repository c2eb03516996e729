/*
 * Registers asset sources from a config node and routes bundle and asset requests to them by
 * bundle name. Setup must run first: it stores the repository base URL and the state manager,
 * builds each source through FactoryManager and records it as not yet loaded. LoadBundles skips
 * bundles already marked loaded, can show the rest in the display's bundle loader, and loads them
 * one after another or all at once. LoadedBundle and LoadedAsset mark a bundle loaded and remove
 * it from that loader before passing the result on. All state is static and shared by every
 * caller.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.game.stateManager;
using assets.framework.core.factories;
using assets.framework.core.repositories;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.AssetLib
{
	public static class AssetManager
	{
		public static string RepositoryUrl { get { return _baseUrl; } }

		private static string _baseUrl;
		private static StateManager _stateManager;

		/// <summary>
		/// Cache looked up by path concatenated with name, for example path "ui/" and name "icon"
		/// give key "ui/icon"; a hit calls onLoad at once.
		/// </summary>
		private static readonly Dictionary<string, Object> LoadedResources = new Dictionary<string, Object>();
		private static readonly Dictionary<string, AssetSource> Bundles = new Dictionary<string, AssetSource>();
		private static readonly Dictionary<string, bool> LoadedBundles = new Dictionary<string, bool>();
		private static readonly Dictionary<string, bool> UnpackBundles = new Dictionary<string, bool>();

		public static void Setup(string baseUrl, RawNode initNode, StateManager stateManager)
		{
			_baseUrl = baseUrl;
			_stateManager = stateManager;
			var bundles = initNode.GetNode("bundles").Array;
			foreach (var n in bundles)
			{
				var bundle = FactoryManager.Instance.Build<AssetSource>(new RawNode(n));
				Bundles[bundle.Name] = bundle;
				LoadedBundles[bundle.Name] = false;
				UnpackBundles[bundle.Name] = false;
			}
		}

		/// <summary>
		/// Returns the asset only on a cache hit or a synchronous load from a source whose bundle
		/// is ready. An async load, or a sync load that must first download the bundle, returns
		/// null and delivers the asset later through onLoad. An unknown bundle name throws from the
		/// dictionary lookup.
		/// </summary>
		public static Object LoadAsset(string name, string path, string extension, string bundle, System.Type type, System.Action<Object> onLoad, bool isAsync = false)
		{
			Object asset;
			if (LoadedResources.TryGetValue(path+name, out asset))
			{
				onLoad(asset);
				return asset;
			}
			var b = Bundles[bundle];
			if (isAsync)
				b.LoadAssetAsync(name, path, extension, type, (obj =>
				{
					LoadedAsset( path+name, bundle, obj, onLoad);
				}));
			else asset = b.LoadAsset(name, path, extension, type, (obj =>
			{
				LoadedAsset( path+name,  bundle, obj, onLoad);
			}));

			return asset;


		}

		/// <summary>
		/// Every name must have been registered by Setup, or the LoadedBundles lookup throws. With
		/// nothing left to load and a null onLoad, the empty list still reaches the chosen loader,
		/// which then does nothing.
		/// </summary>
		public static void LoadBundles(List<string> bundles, System.Action<bool> onLoad, bool isShow = true, bool sequence = true)
		{
			var currentBundles = new List<string>();
			foreach (var bundle in bundles)
			{
				if (!LoadedBundles[bundle]) currentBundles.Add(bundle);
			}
			if (currentBundles.Count == 0 && onLoad != null)
			{
				onLoad(true);
				return;
			}

			if (isShow)
			{
				foreach (var bundle in currentBundles)
				{
					_stateManager.Display.BundlesLoader.AddBundle(bundle);
				}
			}

			if(sequence)LoadBundlesSequence(currentBundles, onLoad);
			else LoadBundlesParallel(currentBundles, onLoad);
		}

		private static void LoadBundle(string name, System.Action<string> onLoaded)
		{
			var source = GetSource(name);

			source.LoadBundle(id=>
			{
				LoadedBundle(id, onLoaded);
			});
		}

	

		/// <summary>
		/// Consumes the list: the first name is removed, and the next call is made only from that
		/// bundle's completion callback, so bundles load strictly one at a time; with A, B, C it
		/// loads A, then B, then C, then calls onLoad(true).
		/// </summary>
		private static void LoadBundlesSequence(List<string> bundles, System.Action<bool> onLoad)
		{
			if (bundles.Count == 0)
			{
				if(onLoad != null) onLoad(true);
				return;
			}

            var bundleName = bundles.First();
			bundles.Remove(bundleName);

			LoadBundle(bundleName, bundleName1 => LoadBundlesSequence(bundles, onLoad));
		}

		/// <summary>
		/// onLoad(true) fires when the number of completions equals the list length; an empty list
		/// never calls it.
		/// </summary>
		private static void LoadBundlesParallel(List<string> bundles, System.Action<bool> onLoad)
		{
			var loadedBundle = new List<string>();
			foreach (var bundle in bundles)
			{
				LoadBundle(bundle, loadedBundleName=>
				{
					loadedBundle.Add( loadedBundleName);
					if (loadedBundle.Count == bundles.Count && onLoad != null)
					{
						onLoad(true);
					}
				});
			}
		}
		private static void LoadedBundle(string bundle, System.Action<string> onLoad)
		{
			if (!LoadedBundles[bundle])
			{
				LoadedBundles[bundle] = true;
			}

			_stateManager.Display.BundlesLoader.RemoveBundle(bundle);
			onLoad(bundle);
		}
		/// <summary>
		/// An arriving asset marks its whole bundle as loaded, so a later LoadBundles call for that
		/// bundle finishes at once.
		/// </summary>
		private static void LoadedAsset(string nameResource, string bundle, Object asset, System.Action<Object> onLoad)
		{
			if (!LoadedBundles[bundle])
			{
				LoadedBundles[bundle] = true;
			}

			_stateManager.Display.BundlesLoader.RemoveBundle(bundle);
			onLoad(asset);
		}

		public static AssetSource GetSource(string bundle)
		{
			return Bundles[bundle];
		}
	}
}
