/*
 * Animation for a Match3 booster: Init reads the field view, booster and target cells from the
 * parameter map and looks up the booster's view data, and both Animate and Active play that data's
 * sound effect.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.match3.model.boosters;
using Assets.game.modelsView.match3.boosters_match3;
using Assets.game.stateManager;
using Assets.game.Components;

namespace Assets.game.views.Field.AnimationViews
{
    public class BoosterAnimationView : AnimationView
    {
        protected FieldView _fieldView;
        protected BoosterMatch3 _booster;
        protected BoosterMatch3View _boosterView;
        protected List<int> _targetCells;

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            _fieldView = GetParam<FieldView>("field_view");
            _booster = GetParam<BoosterMatch3>("booster_match3");
            // Absent target cells become an empty list; without a booster no view data is looked
            // up and PlaySound stays silent.
            _targetCells = GetParam<List<int>>("target_cells") ?? new List<int>();
            _boosterView = _booster == null ? null : _stateManager.Views.Match3View.BoosterMatch3View[_booster.Id];
        }

        protected override IEnumerator Animate()
        {
            PlaySound();
            yield break;
        }

        protected void PlaySound()
        {
            // Plays on the centre channel without looping, only when view data with a non-empty
            // SoundFx exists.
            if (_boosterView != null && !string.IsNullOrEmpty(_boosterView.SoundFx))
                _stateManager.SoundManager.PlayFxSound(_boosterView.SoundFx, ChannelType.Center, LoopType.None, -1f, 1f);
        }

        public override void Active()
        {
            base.Active();
            PlaySound();
        }

        /// <summary>
        /// Runs from Unity's OnDestroy through the base class and drops every held reference.
        /// </summary>
        public override void OnDestroyed()
        {
            base.OnDestroyed();
            _booster = null;
            _boosterView = null;
            _fieldView = null;
            _targetCells = null;
        }
    }
}
