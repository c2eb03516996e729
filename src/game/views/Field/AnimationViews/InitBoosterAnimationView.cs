/*
 * Booster intro animation driven by animator triggers. Animate waits three end-of-frame yields and
 * then fires StartTrigger. Stopping the view leads, through OnStopped, to AnimateEnd. AnimateEnd
 * plays the booster's sound, fires either CancelTrigger or EndTrigger depending on whether Cancel
 * was called, waits the matching duration and destroys the view. Cancel must therefore be called
 * before Stop to pick the cancel branch.
 */
namespace Assets.game.views.Field.AnimationViews
{
    using Assets.game.Components;
    using Assets.game.modelsView.match3.boosters_match3;
    using Assets.game.stateManager;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class InitBoosterAnimationView : AnimationView
    {
        public string StartTrigger;
        public string EndTrigger;
        public float EndAnimationDuration;
        public string CancelTrigger;
        public float CancelAnimationDuration;

        protected bool _isCancel;
        protected BoosterMatch3View _boosterView;

        public void Cancel()
        {
            _isCancel = true;
        }

        /// <summary>
        /// An empty hook that subclasses can override to take extra parameters.
        /// </summary>
        public virtual void SetCustomParam(Dictionary<string, object> param) { }

        protected void PlaySound()
        {
            // Plays nothing when there is no booster view or its sound name is empty.
            if (_boosterView != null && !string.IsNullOrEmpty(_boosterView.SoundFx))
                _stateManager.SoundManager.PlayFxSound(_boosterView.SoundFx, ChannelType.Center);
        }

        protected override IEnumerator Animate()
        {
            // StartTrigger is set at the third end-of-frame after Play starts.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            _animator.SetTrigger(StartTrigger);
        }

        IEnumerator AnimateEnd()
        {
            PlaySound();
            _animator.SetTrigger(_isCancel ? CancelTrigger : EndTrigger);
            // For example, a cancelled booster waits CancelAnimationDuration before it is
            // destroyed.
            yield return  new WaitForSeconds(_isCancel ? CancelAnimationDuration : EndAnimationDuration);
            DoDestroy();
        }

        protected override void OnStopped()
        {
            // Runs as a coroutine on this object, so the GameObject must still be active when
            // stopped.
            StartCoroutine(AnimateEnd());
        }
    }
}
