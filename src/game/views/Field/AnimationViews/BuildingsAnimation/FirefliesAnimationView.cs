/*
 * Spawns one firefly effect for each damaged cell of a fireflies building, then removes itself.
 * Init loads the "fx_firefly_item" prefab, adds each firefly under the element view's parent and
 * starts it. Animate then destroys this object straight away, while the fireflies, which sit under
 * that parent, play on.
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
	public class FirefliesAnimationView : ElementAnimationView
	{
		public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
		{
			base.Init(stateManager, parameters);
			base.transform.localPosition = Vector3.zero;
			ContentView contentView = _stateManager.Views.ContentsView["fx_firefly_item"];
			Object asset = AssetManager.LoadAsset(contentView.Prefab, contentView.Path, contentView.Extension, contentView.Source, typeof(GameObject), delegate
			{
			});
			GameObject prefab = asset as GameObject;
			int num = 0;
			GameObject gameObject = _elementView.transform.parent.gameObject;
			Fireflies fireflies = _model as Fireflies;
			// DamageCells and DamageElements are read in step by index, so DamageElements needs at
			// least as many entries as DamageCells.
			int count = fireflies.AnimationTarget.DamageCells.Count;
			for (int i = 0; i < count; i++)
			{
				int num2 = fireflies.AnimationTarget.DamageCells[i];
				ElementBase target = fireflies.AnimationTarget.DamageElements[i];
				FireflyItemAnimationView component = NGUITools.AddChild(gameObject, prefab).GetComponent<FireflyItemAnimationView>();
				// num gives each firefly its place in the sequence: 0, 1, 2 and so on.
				component.Init(_stateManager, _fieldView, _elementView, num, num2, target);
				component.Play();
				num++;
			}
			// The model's animation target is cleared only after every firefly has been given its
			// cell and element.
			_elementView.Model.AnimationTarget = null;
		}

		protected override IEnumerator Animate()
		{
			Object.Destroy(base.gameObject);
			yield break;
		}
	}
}
