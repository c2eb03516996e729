/*
 * Turns per-turn match statistics from the field view into announcer feedback. It subscribes to
 * six field view events and, during a turn, counts destroyed simple and bonus elements, damage
 * dealt and scored chains. When the turn's animation finishes, it maps the PvE element count or
 * the PvP damage to a combo tier, plays the matching "combo_level_" announcer sound and pooled
 * animation with repeats of the same tier throttled, then resets the counters. Chain scores play
 * stepped note sounds as they happen, and the start of the victory animation plays the totem rush
 * announcer and switches the music. Destroy unsubscribes everything.
 */
using System;
using System.Collections.Generic;
using Assets.game.match3.model;
using Assets.game.match3.model.elements;
using Assets.game.match3.model.elements.behaviours.bonus;
using Assets.game.match3.model.elements.behaviours.simple;
using Assets.game.modelsView.buildings;
using Assets.game.modelsView.match3.announcer;
using Assets.game.stateManager;
using Assets.game.views.Field.AnimationViews;
using UnityEngine;

namespace Assets.game.views.Field
{
    class Jubilation
    {
        /// <summary>
        /// Chains scored in the current turn; picks the note sound and is reset in FinishTurn.
        /// </summary>
        private int _chainsCounter;
        /// <summary>
        /// Damage reported this turn, divided by _pvpDamageModifier to pick the PvP tier.
        /// </summary>
        private int _damageCounter;
        /// <summary>
        /// Simple and bonus elements destroyed this turn, used to pick the PvE tier.
        /// </summary>
        private int _incCounter;
        private FieldView _fieldView;
        private UiHUDText _uiHUDText;
        private readonly GameObject _hudPoint;
        private StateManager _stateManager;
        /// <summary>
        /// Only ever cleared at the end of a turn; while it is false, a set _prevGameover makes
        /// FinishTurn skip the turn.
        /// </summary>
        private bool _isVictory;
        private bool _prevGameover;
        private bool _isPvE;
        /// <summary>
        /// False until the first PvP turn ends, whose tier is discarded.
        /// </summary>
        private bool _firstTurn;
        private AudioClip _clip;
        /// <summary>
        /// Turns since the current tier last announced; an announcer plays only when this is zero.
        /// </summary>
        private int _count;
        private int _pvpDamageModifier;
        /// <summary>
        /// Last non-negative tier seen; starting at -1 makes the first real tier count as new.
        /// </summary>
        private int _prevIndex = -1;
        /// <summary>
        /// Score types treated as chains for the note sounds.
        /// </summary>
        private List<string> _chains = new List<string>() { "three", "four", "five", "cross" };

        public Jubilation(StateManager stateManager, FieldView fieldView)
        {
            _fieldView = fieldView;
            _isPvE = fieldView.Model.BattleType == GameTypes.PvEBattle;
            _stateManager = stateManager;

            _pvpDamageModifier = _fieldView.Model.GlobalDamageModifer;
            // A zero modifier becomes 1 so the division in GetIndexPvP cannot divide by zero.
            if (_pvpDamageModifier == 0)
            {
                _pvpDamageModifier = 1;
            }
            _fieldView.ScoreChanged += ScoreChanged;
            _fieldView.OnGetDamage += OnGetDamage;
            _fieldView.OnFinishAnimation += FinishTurn;
            _fieldView.OnVictoryAnimation += VictoryTurnEnd;
            _fieldView.OnVictoryStartAnimation += VictoryTurnStart;
            _fieldView.OnElementsDestroy += DestroyElements;
            // Horizontal screens anchor HUD text to the field centre, others to the field view
            // object itself.
            _hudPoint = ScreenInfo.IsHorizontal ? _fieldView.CenterOfField : _fieldView.gameObject;

            _uiHUDText = new UiHUDText(stateManager, _hudPoint.gameObject);
            _uiHUDText.SetSpeed(1f);
        }

        /// <summary>
        /// True from the start of an announcer animation until FinishPlayFx returns it to the pool.
        /// </summary>
        public bool IsPlayFx { get; private set; }

        private void DestroyElements(ElementBase element)
        {
            if (element is Simple || element is BonusElementBase)
            {
                _incCounter++;
            }
        }

        private void OnGetDamage(int damage)
        {
            _damageCounter += damage;
        }

        private void ScoreChanged(ScoreRecord score)
        {
            if (_chains.Contains(score.Type))
            {
                // Notes cycle 1 to 9 within a turn: the tenth chain has counter 9, giving 9 % 9 +
                // 1 = 1.
                _stateManager.SoundManager.PlayFxSound("destroy_note_" + (_chainsCounter % 9 + 1), Components.ChannelType.Center, Components.LoopType.None, -1);
                _chainsCounter++;
            }
        }

        /// <summary>
        /// Destroyed elements map to a PvE tier: 12-15 gives 0, 16-23 gives 1, 24 or more gives 3,
        /// fewer than 12 gives -1 (no announcer); 18 elements selects combo_level_1.
        /// </summary>
        private int GetIndexPvE()
        {
            var result = -1;
            if (_incCounter >= 12 && _incCounter <= 15)
            {
                result = 0;
            }
            else if (_incCounter >= 16 && _incCounter <= 23)
            {
                result = 1;
            }
            else if (_incCounter >= 24)
            {
                result = 3;
            }
            return result;
        }

        /// <summary>
        /// Damage divided by the modifier gives the PvP tier: 6-11 gives 2, 12 or more gives 4,
        /// else -1. With 35 damage and modifier 3, integer division yields 11, so tier 2.
        /// </summary>
        private int GetIndexPvP()
        {
            var result = -1;
            var score = _damageCounter / _pvpDamageModifier;
            if (score >= 6 && score <= 11)
            {
                result = 2;
            }
            else if (score >= 12)
            {
                result = 4;
            }
            return result;
        }

        private void FinishTurn()
        {
            // Once the victory animation has started, turn ends return here without announcing or
            // resetting counters.
            if (!_isVictory && _prevGameover)
            {
                return;
            }

            var index = !_isPvE ? GetIndexPvP() : GetIndexPvE();

            // A new tier restarts the cadence; a repeated tier, or a turn with no tier, advances
            // _count, which wraps from 4 back to 0. With tier 1 on five turns in a row, the
            // announcer plays on the first and the fifth.
            if (_prevIndex != index && index != -1)
            {
                _count = 0;
                _prevIndex = index;
            }
            else
            {
                _count++;
                if (_count > 3)
                {
                    _count = 0;
                }
            }
            if (_count != 0)
            {
                index = -1;
            }
            // The first turn of a PvP battle never announces, whatever its tier.
            if (!_isPvE && !_firstTurn)
            {
                index = -1;
                _firstTurn = true;
            }
            // Replay battles show no announcer, but the cadence above still advances.
            if (index >= 0 && _fieldView.Model.BattleType != GameTypes.ReplayBattle)
            {
                var announcer = _stateManager.Views.Match3View.AnnouncersView["combo_level_" + index];
                if (!string.IsNullOrEmpty(announcer.SoundFx))
                {
                    _stateManager.SoundManager.PlayFxSound(announcer.SoundFx, Components.ChannelType.Center, Components.LoopType.None, -1);
                }
                if (!string.IsNullOrEmpty(announcer.FxEffect))
                {
                    // The effect comes from the field's pool under the same anchor as the HUD text
                    // and goes back via FinishPlayFx.
                    var animationView = _fieldView.Pool.AddChild(ScreenInfo.IsHorizontal ? _fieldView.CenterOfField : _fieldView.gameObject, announcer.FxEffect).GetComponent<AnimationView>();
                    animationView.Init(_stateManager, null);
                    IsPlayFx = true;
                    animationView.OnCallDestroy += FinishPlayFx;
                    animationView.Play();
                }
            }
            // Counters reset only after the turn is evaluated, so every event between two turn
            // ends counts toward one turn.
            _chainsCounter = 0;
            _damageCounter = 0;
            _incCounter = 0;
            _isVictory = false;
        }

        private void FinishPlayFx(AnimationView sender)
        {
            // Unsubscribes before pooling so a reused object does not call back into this
            // instance.
            sender.OnCallDestroy -= FinishPlayFx;
            _fieldView.Pool.MoveToPool(sender.gameObject);
            IsPlayFx = false;
        }

        private void VictoryTurnEnd()
        {
        }

        private void VictoryTurnStart()
        {
            _prevGameover = true;
            var announcer = _stateManager.Views.Match3View.AnnouncersView["totem_rush"];
            if (!string.IsNullOrEmpty(announcer.SoundFx))
            {
                _stateManager.SoundManager.PlayFxSound(announcer.SoundFx, Components.ChannelType.Center, Components.LoopType.None, -1);
            }
            // The clip playing before the cross-fade is kept in _clip.
            _clip = _stateManager.SoundManager.GetMainClipPlay();
            _stateManager.SoundManager.CrossFadePlaySound("totemrush_theme", Components.LoopType.Simple, 0.5f);

            if (!string.IsNullOrEmpty(announcer.FxEffect))
            {
                var animationView = _fieldView.Pool.AddChild(ScreenInfo.IsHorizontal ? _fieldView.CenterOfField : _fieldView.gameObject, announcer.FxEffect).GetComponent<AnimationView>();
                animationView.Init(_stateManager, null);
                IsPlayFx = true;
                animationView.OnCallDestroy += FinishPlayFx;
                animationView.Play();
            }
        }

        /// <summary>
        /// Detaches every handler added in the constructor and drops references; the instance is
        /// not meant to be used afterwards.
        /// </summary>
        public void Destroy()
        {
            _fieldView.ScoreChanged -= ScoreChanged;
            _fieldView.OnFinishAnimation -= FinishTurn;
            _fieldView.OnVictoryAnimation -= VictoryTurnEnd;
            _fieldView.OnVictoryStartAnimation -= VictoryTurnStart;
            _fieldView.OnGetDamage -= OnGetDamage;
            _fieldView.OnElementsDestroy -= DestroyElements;
            _fieldView = null;

            if (_uiHUDText != null)
            {
                _uiHUDText.Destroy();
            }
            _uiHUDText = null;

            _stateManager = null;
        }
    }
}
