/*
 * Plays a mortar strike. The view moves to the struck element's view, or to the target cell when
 * the first damaged element is null, plays the launch sound and waits. It then fires "Activate".
 * If "fx_mortar_explosion" content exists, it spawns the explosion, sets the struck view to
 * destroy, and builds a view for the target element at the target cell. Counted from the first
 * wait, the waits total ActivateDuration + 0.03 seconds (ActivateDuration - 0.35 + 0.18 + 0.2).
 */
using Assets.AssetLib;
using Assets.game.Components;
using Assets.game.match3.model.elements;
using Assets.game.modelsView.content;
using Assets.game.stateManager;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BuildingsAnimation
{
	public class MortarAnimationView : ElementAnimationView
	{
		protected override IEnumerator Animate()
		{
			ElementView targetView = null;
			Vector3 targetPos;
			// DamageElements needs at least one entry, and a non-null first entry must have a view
			// in _fieldView.Elements, because the indexer is used directly.
			if (_model.AttackTarget.DamageElements[0] != null)
			{
				targetView = _fieldView.Elements[_model.AttackTarget.DamageElements[0]];
				targetPos = targetView.transform.localPosition;
				base.transform.localPosition = targetPos;
				_stateManager.SoundManager.PlayFxSound("mortar_activate", ChannelType.Center, LoopType.None, -1f, 1f);
				yield return new WaitForSeconds(_model.ActivateDuration - 0.35f);
			}
			else
			{
				// With no damaged element, the strike aims at the target cell's position and no
				// view is destroyed later.
				targetPos = ElementView.TransformIndexToPosition(_model.AttackTarget.TargetCell.Id);
				base.transform.localPosition = targetPos;
				_stateManager.SoundManager.PlayFxSound("mortar_activate", ChannelType.Center, LoopType.None, -1f, 1f);
				yield return new WaitForSeconds(_model.ActivateDuration - 0.35f);
			}
			_animator.SetTrigger("Activate");
			yield return new WaitForSeconds(0.18f);
			if (_stateManager.Views.ContentsView.Exist("fx_mortar_explosion"))
			{
				ContentView view = _stateManager.Views.ContentsView["fx_mortar_explosion"];
				Object goPrefab = AssetManager.LoadAsset(view.Prefab, view.Path, view.Extension, view.Source, typeof(GameObject), delegate
				{
				});
				GameObject viewPrefab = goPrefab as GameObject;
				AnimationView fx = NGUITools.AddChild(_fieldView.gameObject, viewPrefab).GetComponent<AnimationView>();
				AnimationView animationView = fx;
				StateManager stateManager = _stateManager;
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				dictionary.Add("field_view", _fieldView);
				animationView.Init(stateManager, dictionary);
				fx.transform.localPosition = targetPos + new Vector3(100f, -100f);
				// The explosion destroys itself when its own animation finishes, without waiting
				// for this view.
				fx.OnFinished += delegate
				{
					fx.DoDestroy();
				};
				fx.Play();
				if (targetView != null)
				{
					// targetView is set only in the first branch above, so it stays null when
					// there was no damaged element.
					targetView.SetState(ElementViewState.Destroy);
				}
				_stateManager.SoundManager.PlayFxSound("mortar_explosion", ChannelType.Center, LoopType.None, -1f, 1f);
				// The new target element's view is built only when the explosion content exists,
				// right after the old view is set to destroy.
				_fieldView.InitElementView(_model.AttackTarget.TargetElement, _model.AttackTarget.TargetCell.Id);
			}
			yield return new WaitForSeconds(0.2f);
			// Stop leads to OnStopped, which destroys this view.
			Stop();
		}

		protected override void OnStopped()
		{
			DoDestroy();
		}
	}
}
