/*
 * Sends a heal effect from a healing building to each element it heals, then removes itself. Init
 * loads the "fx_heal" prefab. For each heal target that still has a view on the field and is not
 * the healer itself, it adds a HealAnimationView under the element's parent, passes it the target
 * and its int array, and plays it. Animate destroys this object at once, while the spawned effects
 * keep running.
 */
using Assets.AssetLib;
using Assets.game.match3.model.elements;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.modelsView.content;
using Assets.game.stateManager;
using Assets.game.views.Field.AnimationViews.ElementsAnimation;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BuildingsAnimation
{
	public class MaxHealAnimationView : ElementAnimationView
	{
		public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
		{
			base.Init(stateManager, parameters);
			base.transform.localPosition = Vector3.zero;
			ContentView contentView = _stateManager.Views.ContentsView["fx_heal"];
			Object asset = AssetManager.LoadAsset(contentView.Prefab, contentView.Path, contentView.Extension, contentView.Source, typeof(GameObject), delegate
			{
			});
			GameObject prefab = asset as GameObject;
			int num = 0;
			GameObject gameObject = _elementView.transform.parent.gameObject;
			MaxHeal maxHeal = _model as MaxHeal;
			foreach (KeyValuePair<ElementBase, int[]> healTarget in maxHeal.HealTargets)
			{
				// Skipped targets do not advance num, so the indices handed out stay consecutive.
				if (!_fieldView.Elements.ContainsKey(healTarget.Key) || (object)maxHeal == healTarget.Key)
				{
					continue;
				}
				HealAnimationView component = NGUITools.AddChild(gameObject, prefab).GetComponent<HealAnimationView>();
				component.Init(_stateManager, _fieldView, _elementView, num, healTarget.Key, healTarget.Value);
				component.Play();
				num++;
			}
			// The animation target is cleared only after all heal effects have been started.
			_elementView.Model.AnimationTarget = null;
		}

		protected override IEnumerator Animate()
		{
			Object.Destroy(base.gameObject);
			yield break;
		}
	}
}
