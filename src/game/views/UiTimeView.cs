/*
 * Shows a countdown for time-limited levels. Init subscribes to the map's timerTick event, hides
 * the moves view in favour of the time view and removes any UiMoveView on the same object. Each
 * tick writes the remaining time into the label and sets the fill to the remaining fraction of the
 * starting limit. OnDestroy detaches the handler.
 */
using assets.framework.core.events;
using Assets.game.match3.model;
using Assets.game.match3.model.events;
using Assets.game.match3.model.events.modelParams;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views
{
	public class UiTimeView : MonoBehaviour
	{
		public UILabel TimeLabel;
		public UISprite FillSprite;
		public GameObject MoveViewRoot;
		public GameObject TimeViewRoot;
		private Match3Map _map;
		private float _startTime;
		private float _currentTime;

		public void Init(StateManager sm, Match3Map map)
		{
			_map = map;
			_map.Event.Attach(_map.Match3MapEvent.timerTick, OnTick, "*UiTimeView -> Init");
			_startTime = _map.TimeLimit;
			TimeLabel.text = GetShieldTime((long) _startTime);
			MoveViewRoot.SetActive(false);
			TimeViewRoot.SetActive(true);
			var moveView = GetComponent<UiMoveView>();
			if (moveView != null)
				Destroy(moveView);
		}

		private void OnTick(CoreParams cp, IModelParams modelParams)
		{
			var mp = (Match3MapParams) modelParams;
			TimeLabel.text = GetShieldTime(mp.TimeLimit);
			_currentTime = mp.TimeLimit;
			// The fill falls from 1 toward 0; a start of 60 with 15 left gives 0.25.
			FillSprite.fillAmount = _currentTime/_startTime;
		}

		/// <summary>
		/// Picks the format from the largest non-zero unit. Under a minute it shows two-digit
		/// seconds (7 gives "07"). Minutes give "m:ss" (125 gives "2:05"), and exactly one minute
		/// shows "60". Hours show "h : m" and days show "d : h", each dropping the lower unit when
		/// it is zero (3600 gives "1 : ").
		/// </summary>
		private string GetShieldTime(long seconds)
		{
			var t = System.TimeSpan.FromSeconds(seconds);
			var answer = "{3}";
			if (t.Minutes > 0)
				answer = t.Seconds == 0 && t.Minutes == 1 ? "60" : "{2}:{3}";
			if (t.Hours > 0)
				answer = "{1} : " + (t.Minutes == 0 ? string.Empty : "{2}");
			if (t.Days > 0)
				answer = "{0} : " + (t.Hours == 0 ? string.Empty : "{1}");
			return string.Format(answer, t.Days, t.Hours, t.Minutes, t.Seconds >= 10 ? t.Seconds.ToString() : "0" + t.Seconds);
		}
		
		private void OnDestroy()
		{
			// Destruction before Init leaves no handler to detach.
			if(_map == null)
				return;
			_map.Event.Detach(_map.Match3MapEvent.timerTick, OnTick);
			_map = null;
		}
	}
}
