/*
 * Shows a tutorial hand that points from one board cell toward another, and removes it when the
 * next turn starts. Init orders the two cell ids so the smaller one comes first, then places the
 * hand on that cell. Animate subscribes to the model's startTurn event and picks an animator
 * trigger from the direction between the two cells. The first startTurn after that unsubscribes
 * and destroys the view.
 */
using assets.framework.core.events;
using Assets.game.match3.model;
using Assets.game.stateManager;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
	public class TutorialHandAnimationView : AnimationView
	{
		private FieldView _fieldView;
		private int _firstCell;
		private int _secondCell;

		public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
		{
			base.Init(stateManager, parameters);
			List<object> obj = GetParam<List<object>>("cells");
			_fieldView = GetParam<FieldView>("field_view");
			_firstCell = Convert.ToInt32(obj[0]);
			_secondCell = Convert.ToInt32(obj[1]);
			// Swaps the two ids without a temporary, so _firstCell always ends up the smaller one;
			// for example, 10 and 3 become 13 and 10, then 3 and 10.
			if (_firstCell > _secondCell)
			{
				_firstCell += _secondCell;
				_secondCell = _firstCell - _secondCell;
				_firstCell -= _secondCell;
			}
			transform.transform.localPosition = ElementView.TransformIndexToPosition(_firstCell);
		}

		private void OnStartTurn(CoreParams arg1, IModelParams arg2)
		{
			// Detaching first keeps the model event from calling back into a view that has been
			// destroyed.
			_fieldView.Model.Event.Detach(_fieldView.Model.Match3MapEvent.startTurn, OnStartTurn);
			DoDestroy();
		}

		private void ShowTutorialHand()
		{
			// The direction is taken from the lower-id cell toward the higher one; a null result
			// sets no trigger.
			LinkDirection? linkDirection = _fieldView.Model[_firstCell].CheckLinkDirection(_secondCell);
			if (linkDirection.HasValue)
			{
				switch (linkDirection.Value)
				{
				case LinkDirection.Down:
					_animator.SetTrigger("down");
					break;
				case LinkDirection.Up:
					_animator.SetTrigger("up");
					break;
				case LinkDirection.Right:
					_animator.SetTrigger("right");
					break;
				case LinkDirection.Left:
					_animator.SetTrigger("left");
					break;
				}
			}
		}

		protected override IEnumerator Animate()
		{
			_fieldView.Model.Event.Attach(_fieldView.Model.Match3MapEvent.startTurn, OnStartTurn, "*TutorialHandAnimationView -> Init");
			ShowTutorialHand();
			yield break;
		}
	}
}
