/*
 * Shows a totem booster placed on a cell, with a countdown of turns. Init checks that there are
 * target cells and that the booster can activate. It then sets the icon and tint, starts the
 * counter, listens for the map's end-of-turn event and registers itself with the field and the
 * boosters controller; otherwise it stops. OnStopped detaches the event, clears the label and
 * plays the exit state, and OnDestroyed removes the controller link.
 */
using System.Collections;
using System.Collections.Generic;
using assets.framework.core.events;
using Assets.game.match3.model;
using Assets.game.match3.model.boosters;
using Assets.game.modelsView.match3.boosters_match3;
using Assets.game.stateManager;
using UniLinq;
using UnityEngine;
using StateOnCooldownBooster = Assets.game.match3.model.boosters.StateOnCooldownBooster;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
    class TotemBoosterAnimationView : BoosterAnimationView
    {
        public SpriteRenderer Icon;
        public UILabel Label;

        /// <summary>
        /// Set only when Init succeeds, so OnDestroyed skips the controller for a view that stopped
        /// early.
        /// </summary>
        private Match3Cell _cell;
        /// <summary>
        /// Turns left on the label; a StateOnCooldownBooster starts it at MaxSteps, and any other
        /// booster starts it at 0.
        /// </summary>
        private int _cooldown;
        private int _oldSpentSteps;

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            if (_targetCells.Count > 0)
            {
                if (_booster.CheckActivate(_targetCells))
                {
                    Icon.sprite = _stateManager.Display.GetSpriteFromSpriteAtlas(_boosterView.Icon + "_sprite");
                    var booster = _booster as StateOnCooldownBooster;
                    _cooldown = booster == null ? 0 : booster.MaxSteps;
                    // The spent-step count is remembered so OnEndTurn can tell a turn that used a
                    // step from one that did not.
                    _oldSpentSteps = _fieldView.Model.SpentSteps;
                    UpdateLabel();
                    _fieldView.Model.Event.Attach(_fieldView.Model.Match3MapEvent.endTurn,OnEndTurn, "*TotemBoosterAnimationView -> Init");

                    var viewDescription = stateManager.Views.Match3View.BoosterColorView[_boosterView.Fon];
                    var color = viewDescription.Color;
                    SetColor(color);
                    
                    var index = _targetCells.First();
                    _cell = _fieldView.Model[index];
                    if (!_fieldView.Boosters.ContainsKey(_booster))
                    {
                        _fieldView.Boosters[_booster] = this;
                    }
                    _fieldView.BoostersController.SetTotemBooster(_cell, this);
                }
                else
                {
                    Stop();
                }
            }else
            {
                Stop();
            }
        }

        private void OnEndTurn(CoreParams coreParams, IModelParams modelParams)
        {
            // An end of turn without a change in SpentSteps does not count down. With MaxSteps 3
            // the label reads 3, then 2, then 1, and finally nothing.
            if (_fieldView.Model.SpentSteps == _oldSpentSteps)
                return;
            _oldSpentSteps = _fieldView.Model.SpentSteps;
            _cooldown--;
            UpdateLabel();
        }

        private void UpdateLabel()
        {
            // A count of zero or below shows no text.
            Label.text = _cooldown > 0 ? _cooldown.ToString() : string.Empty;
        }

        private void SetColor(Color32 color)
        {
            // Inactive children are included, and only renderers whose name contains "color" or
            // "glow" get the booster's tint.
            var renderers = gameObject.GetComponentsInChildren<SpriteRenderer>(true);
            foreach (var renderer in renderers)
            {
               if(renderer.name.Contains("color") ||renderer.name.Contains("glow"))
                renderer.color = color;
            }
        }

        protected override IEnumerator Animate()
        {
            PlaySound();
            // Signals OnFinishing at once; the totem stays on the field until it is stopped.
            OnFinishing();
            yield break;
        }

        protected override void OnStopped()
        {
            _fieldView.Model.Event.Detach(_fieldView.Model.Match3MapEvent.endTurn, OnEndTurn);
            Label.text = string.Empty;
            // No DoDestroy is called here; the exit state is played instead.
            PlayAnyState("fx_booster_totem_out");
        }

        public override void OnDestroyed()
        {
            if (_cell != null)
            {
                _fieldView.BoostersController.RemoveTotemBooster(_cell, this);
            }
            base.OnDestroyed();
        }
    }
}
