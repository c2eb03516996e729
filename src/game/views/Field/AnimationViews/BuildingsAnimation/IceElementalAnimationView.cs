/*
 * Draws a vertical frost beam in the tower's column using shader fill values. The fill grows from
 * the tower's row up to the row of its lowest-numbered target cell, holds for 0.8 seconds, then
 * fades out and destroys the view. The fields are protected, so subclasses run the same sequence.
 */
using Assets.game.match3.model;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.stateManager;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BuildingsAnimation
{
	public class IceElementalAnimationView : ElementAnimationView
	{
		public SpriteRenderer RenderEffect;

		protected float Fill;

		protected float MaxFill;

		protected float StartFill;

		protected float Alfa;

		public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
		{
			base.Init(stateManager, parameters);
			Vector3 vector = new Vector3(_elementView.transform.localPosition.x, 0f, 0f);
			base.transform.localPosition = vector;
			// Fill is a fraction of the board height; with a height of 8 and the element in row 5,
			// the start is (8 - 5 - 1) / 8 = 0.25.
			float num = (float)(Match3Map.Height - _model.Cell.Row - 1) / (float)Match3Map.Height;
			Fill = num;
			StartFill = num;
			Alfa = 1f;
			IceMage iceMage = _model as IceMage;
			// This formula has no "- 1", so for a given row it gives one row's worth (1 / Height)
			// more than the start formula does.
			MaxFill = (float)(Match3Map.Height - _model.Map[iceMage.TargetCells.Min()].Row) / (float)Match3Map.Height;
			RenderEffect.material.SetFloat("_StartFill", StartFill);
			RenderEffect.material.SetFloat("_Fill", Fill);
			RenderEffect.material.SetFloat("_Alfa", Alfa);
		}

		protected override IEnumerator Animate()
		{
			// Because this is a do-while, the fill grows by at least one 0.05 step even when it
			// already meets MaxFill; going from 0.25 to 0.75 takes 10 steps.
			do
			{
				yield return new WaitForSeconds(0.001f);
				Fill += 0.05f;
				RenderEffect.material.SetFloat("_Fill", Fill);
			}
			while (Fill < MaxFill);
			yield return new WaitForSeconds(0.8f);
			// Alpha drops 0.04 per step, about 25 steps from 1 to 0, and DoDestroy runs once it
			// reaches zero or below.
			do
			{
				yield return new WaitForSeconds(0.001f);
				if (Alfa > 0f)
				{
					Alfa -= 0.04f;
				}
				RenderEffect.material.SetFloat("_Alfa", Alfa);
			}
			while (Alfa > 0f);
			DoDestroy();
		}
	}
}
