/*
 * Bombards a random part of the board with ship attacks. Init remembers the parent object, loads
 * the "fx_ship_attack" prefab if that content exists, and reads the tutorial flag. Animate picks
 * the cells and starts one delayed AnimationAttack coroutine for each. It then waits five seconds
 * and stops, which destroys the view.
 */
using Assets.game.match3.model;
using Assets.game.modelsView.content;
using Assets.game.stateManager;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BuildingsAnimation
{
	public class ShipPvPAnimationView : BoosterAnimationView
	{
		private GameObject _parent;

		private GameObject _prefabAttack;

		private bool _isTutor;

		public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
		{
			base.Init(stateManager, parameters);
			_parent = base.transform.parent.gameObject;
			if (_stateManager.Views.ContentsView.Exist("fx_ship_attack"))
			{
				ContentView contentView = _stateManager.Views.ContentsView["fx_ship_attack"];
				_prefabAttack = (Assets.AssetLib.AssetManager.LoadAsset(contentView.Prefab, contentView.Path, contentView.Extension, contentView.Source, typeof(GameObject), delegate
				{
				}) as GameObject);
			}
			_isTutor = GetParam<bool>("is_tutorial");
		}

		protected override IEnumerator Animate()
		{
			List<int> damageCellsId = new List<int>();
			int num = 0;
			// The candidates are cells 0 to 71, or 16 to 71 in the tutorial; removing 40 at random
			// leaves 32 attacked cells normally and 16 in the tutorial.
			if (_isTutor)
			{
				num = 16;
			}
			for (int i = num; i < 72; i++)
			{
				damageCellsId.Add(i);
			}
			for (int i = 0; i < 40; i++)
			{
				// With int bounds, Random.Range excludes the upper bound, so index is always a
				// valid position in the shrinking list.
				int index = Random.Range(0, damageCellsId.Count);
				damageCellsId.RemoveAt(index);
			}
			foreach (int cellId in damageCellsId)
			{
				// Outside the tutorial, the delay grows with cellId / Match3Map.Width at 0.3 s per
				// unit, plus 0.1 to 0.5 s of jitter, so cells with higher ids tend to be hit
				// later; the tutorial uses a flat random 0.1 to 2 s.
				float time = ((!_isTutor) ? (cellId / Match3Map.Width * 0.3f + Random.Range(0.1f, 0.5f)) : Random.Range(0.1f, 2f));
				StartCoroutine(AnimationAttack(time, cellId));
			}
			// The five-second wait gives the staggered attacks time to start, since they run as
			// coroutines on this component.
			yield return new WaitForSeconds(5f);
			Stop();
		}

		private IEnumerator AnimationAttack(float timeWait, int cellId)
		{
			if (timeWait != 0f)
			{
				yield return new WaitForSeconds(timeWait);
			}
			// Each attack is added under the same parent as this view and learns its cell through
			// "target_cell_id".
			AnimationView fx = NGUITools.AddChild(_parent, _prefabAttack).GetComponent<AnimationView>();
			AnimationView animationView = fx;
			StateManager stateManager = _stateManager;
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("target_cell_id", cellId);
			animationView.Init(stateManager, dictionary);
			fx.Play();
		}

		protected override void OnStopped()
		{
			DoDestroy();
		}
	}
}
