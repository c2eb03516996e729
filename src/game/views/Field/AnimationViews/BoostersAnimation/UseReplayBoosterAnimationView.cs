/*
 * Plays a short banner announcing that a user used a booster. Init fills in the user's name, the
 * booster title and a booster icon, then parks the view far below the screen. Animate waits three
 * end-of-frame points, moves the view back to the origin, plays its Animation for two seconds and
 * stops; stopping destroys the view.
 */
using Assets.game.modelsView.match3.boosters_match3;
using Assets.game.stateManager;
using Assets.game.views.Boosters;
using assets.framework.core.repositories;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
	public class UseReplayBoosterAnimationView : AnimationView
	{
		public UILabel UserTitle;
		public UILabel BoosterTitle;
		public GameObject BoosterPlacer;

		public string BoosterId { get; private set; }

		public RawNode RawNodeBooster { get; private set; }

		public List<object> Cells { get; private set; }

		public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
		{
			base.Init(stateManager, parameters);
			BoosterId = GetParam<string>("booster_id");
			RawNodeBooster = GetParam<RawNode>("booster_node");
			// ToList copies the list it is given, so later changes to the caller's list do not
			// reach Cells.
			Cells = GetParam<List<object>>("cells").ToList();
			// The localized template gets the first name as {0} and the last name as {1}.
			UserTitle.text = string.Format(Localization.Get("ui-user_use_booster", string.Empty), GetParam<string>("first_name"), GetParam<string>("last_name"));
			BoosterMatch3View boosterMatch3View = _stateManager.Views.Match3View.BoosterMatch3View[BoosterId];
			BoosterTitle.text = Localization.Get(boosterMatch3View.Title, string.Empty);
			BoosterViewObject component = _stateManager.Display.AddChild(BoosterPlacer, "BoosterViewObject", true, false, null).GetComponent<BoosterViewObject>();
			// The icon gets the booster's view data plus an extra argument of 0, and its overlay
			// icon is switched off next.
			component.SetBooster(_stateManager, boosterMatch3View, 0);
			component.OverlayIcon.enabled = false;
			// Parking the view at y = -10000 keeps the filled-in banner out of sight until Animate
			// moves it to the origin.
			base.transform.localPosition = new Vector3(0f, -10000f, 0f);
		}

		protected override IEnumerator Animate()
		{
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			base.transform.localPosition = Vector3.zero;
			_animation.Play();
			yield return new WaitForSeconds(2f);
			Stop();
		}

		protected override void OnStopped()
		{
			DoDestroy();
		}
	}
}
