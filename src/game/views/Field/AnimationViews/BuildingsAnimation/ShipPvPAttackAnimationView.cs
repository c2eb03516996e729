/*
 * Plays one ship hit on a single cell. The view is placed up and to the left of the cell and fires
 * "Activate". After 0.18 s it spawns the "fx_ship_fire" effect, if that content exists, along with
 * an explosion sound. 0.2 s later it stops and destroys itself. The view must already have a
 * parent, which also receives the fire effect.
 */
using Assets.AssetLib;
using Assets.game.Components;
using Assets.game.modelsView.content;
using Assets.game.stateManager;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BuildingsAnimation
{
	public class ShipPvPAttackAnimationView : AnimationView
	{
		private GameObject _parent;

		/// <summary>
		/// Holds -1 until Init reads "target_cell_id".
		/// </summary>
		private int _targetCellId = -1;

		public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
		{
			base.Init(stateManager, parameters);
			_targetCellId = GetParam<int>("target_cell_id");
			_parent = base.transform.parent.gameObject;
		}

		protected override IEnumerator Animate()
		{
			// Subtracting (70, -70) shifts the view 70 units left and 70 units up from the cell
			// centre.
			Vector3 targetPos = ElementView.TransformIndexToPosition(_targetCellId) - new Vector3(70f, -70f);
			base.transform.localPosition = targetPos;
			_animator.SetTrigger("Activate");
			yield return new WaitForSeconds(0.18f);
			if (_stateManager.Views.ContentsView.Exist("fx_ship_fire"))
			{
				ContentView view = _stateManager.Views.ContentsView["fx_ship_fire"];
				Object goPrefab = AssetManager.LoadAsset(view.Prefab, view.Path, view.Extension, view.Source, typeof(GameObject), delegate
				{
				});
				GameObject viewPrefab = goPrefab as GameObject;
				AnimationView fx = NGUITools.AddChild(_parent, viewPrefab).GetComponent<AnimationView>();
				// The fire effect is initialised with null parameters.
				fx.Init(_stateManager, null);
				// Adding (100, -100) to the view's spot puts the fire at a net (30, -30) from the
				// cell centre.
				fx.transform.localPosition = targetPos + new Vector3(100f, -100f);
				fx.OnFinished += delegate
				{
					fx.DoDestroy();
				};
				fx.Play();
				_stateManager.SoundManager.PlayFxSound("mortar_explosion", ChannelType.Center, LoopType.None, 0.5f, 1f);
			}
			yield return new WaitForSeconds(0.2f);
			Stop();
		}

		protected override void OnStopped()
		{
			DoDestroy();
		}
	}
}
