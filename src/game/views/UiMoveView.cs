/*
 * Shows the remaining move count of a match-3 map and keeps it in sync through the map's
 * changeSteps event. Init removes any time view on the same object and adds a free-steps widget
 * for PvE battles that aren't time games. A drop in moves updates the label at once, while a gain
 * plays an animation and updates it 0.7 seconds later. OnDestroy detaches the handler.
 */
using assets.framework.core.events;
using Assets.framework.models.transactions;
using Assets.game.Components;
using Assets.game.match3.model;
using Assets.game.stateManager;
using UnityEngine;
using Assets.game.views.Field;
using System.Collections;

namespace Assets.game.views
{
    public class UiMoveView : MonoBehaviour
    {
        public UILabel title;
        public UILabel countSteps;
        public GameObject Root;
        public GameObject MoveViewPlacer;

        private Match3Map _map;
        private Animator _animator;

        /// <summary>
        /// The last step count seen. OnEndTurn compares it with the new value to tell a gain from a
        /// spend.
        /// </summary>
        private int _curentSteps;
        private UiGetFreeSteps _getFreeSteps;

        public void Init(StateManager sm, Match3Map map, FieldView field)
        {
            _map = map;
            countSteps.text = _map.Steps.ToString();
            _curentSteps = _map.Steps;

            _map.Event.Attach(_map.Match3MapEvent.changeSteps, OnEndTurn, "*UiMoveView -> Init");
            _animator = GetComponent<Animator>();

            // A time view on the same object is destroyed, so only the move counter stays.
            UiTimeView uiTime = GetComponent<UiTimeView>();
            if (uiTime != null)
            {
                Destroy(uiTime);
            }

            if (map.GameType != GameTypes.Time && map.BattleType == GameTypes.PvEBattle)
            {
                _getFreeSteps =
                    sm.Display.AddChild(MoveViewPlacer, "UIGetFreeSteps").GetComponent<UiGetFreeSteps>();
                _getFreeSteps.Init(sm, field);
            }
        }

        public void OnChangeOrientation(GameObject newPlacer)
        {
            transform.SetParent(newPlacer.transform, false);
        }

        private void OnEndTurn(CoreParams cp, IModelParams modelParams)
        {
            int oldStep = _curentSteps;
            _curentSteps = _map.Steps;
            // With equal or fewer steps the label updates immediately, for example 10 to 9. With
            // more steps, for example 9 to 12, the "Play" trigger fires and the label changes
            // after the delay.
            if (oldStep >= _curentSteps)
            {
                countSteps.text = _map.Steps.ToString();
            }
            if (oldStep < _curentSteps)
            {
                _animator.SetTrigger("Play");
                StartCoroutine(AnimateMove(0.7f));
            }
        }

        private IEnumerator AnimateMove(float time)
        {
            yield return new WaitForSeconds(time);
            countSteps.text = _map.Steps.ToString();
        }

        /// <summary>
        /// Detaching stops the map from calling OnEndTurn on a destroyed view.
        /// </summary>
        void OnDestroy()
        {
            if (_map != null)
            {
                _map.Event.Detach(_map.Match3MapEvent.changeSteps, OnEndTurn);
                _map = null;
            }
        }
    }
}
