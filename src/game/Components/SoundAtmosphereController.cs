/*
 * Plays a named ambient soundscape: an optional looping main track plus two independent chains of
 * randomly chosen one-shot sounds. Each chain picks a sound, waits a delay drawn from the view's
 * settings, plays it and, on the sound's onStopped event, starts over. Init must run before Play
 * because every step reads the SoundAtmosphereView it loads. The _isDestoryed flag stops both
 * chains after DoDestroy or OnDestroy, and DoDestroy also detaches the chain handlers so stopping
 * sounds cannot restart them.
 */
using Assets.game.modelsView.content;
using Assets.game.stateManager;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.game.Components
{
    public class SoundAtmosphereController : MonoBehaviour
    {
        private SoundAtmosphereView _view;
        private StateManager _stateManager;
        private bool _isDestoryed;

        private CrossFadeSource _soundLarge;
        public CrossFadeSource _soundMain;
        private CrossFadeSource _soundSmall;

        public string Name { get; private set; }

        public void Init(StateManager stateManager, string name)
        {
            Name = name;
            _stateManager = stateManager;
            _view = _stateManager.Views.SoundAtmosphereView[name];
        }

        public void Play()
        {
            if (_isDestoryed)
                return;

            // A LoopType of 0 selects seamless looping and any other value selects a plain loop;
            // an empty MainSounds skips the main track.
            if (!string.IsNullOrEmpty(_view.MainSounds))
                _soundMain = _stateManager.SoundManager.PlayFxSound(_view.MainSounds, ChannelType.Center, _view.LoopType == 0 ? LoopType.Seamless : LoopType.Loop, -1, _view.CrossFadeTime);

            // Passing null starts each chain without any handler to detach.
            PlaySoundLarge(null);
            PlaySoundSmall(null);
        }

        private IEnumerator PlaySoundLargeDelay(string name)
        {
            float delay = 0;
            // One delay entry is a fixed wait, two or more give a random float between the first
            // two (LargeDelay [2, 5] waits from 2 to 5 seconds), and an empty list gives no wait.
            if (_view.LargeDelay.Count == 1)
            {
                delay = _view.LargeDelay[0];
            }
            else if (_view.LargeDelay.Count > 1)
            {
                delay = Random.Range(_view.LargeDelay[0], _view.LargeDelay[1]);
            }

            yield return new WaitForSeconds(delay);

            _soundLarge = _stateManager.SoundManager.PlayFxSound(name, ChannelType.Center, LoopType.None, -1, 1);
            // When the sound could not be played, the chain restarts at once with a new pick and
            // delay instead of stopping.
            if (_soundLarge == null)
                PlaySoundLarge(null);
            else
                _soundLarge.onStopped += PlaySoundLarge;
        }

        private void PlaySoundLarge(CrossFadeSource soundSource)
        {
            if (_isDestoryed)
                return;

            // The handler is detached before the next play so each finished sound triggers the
            // chain only once.
            if (soundSource != null)
                soundSource.onStopped -= PlaySoundLarge;

            string name = GetRandomSound(_view.LargeSounds);
            if (!string.IsNullOrEmpty(name))
                StartCoroutine(PlaySoundLargeDelay(name));
        }

        private IEnumerator PlaySoundSmallDelay(string name)
        {
            float delay = 0;
            if (_view.SmallDelay.Count == 1)
            {
                delay = _view.SmallDelay[0];
            }
            else if (_view.SmallDelay.Count > 1)
            {
                delay = Random.Range(_view.SmallDelay[0], _view.SmallDelay[1]);
            }

            yield return new WaitForSeconds(delay);

            _soundSmall = _stateManager.SoundManager.PlayFxSound(name, ChannelType.Center, LoopType.None, -1, 1);
            if (_soundSmall == null)
                PlaySoundSmall(null);
            else
                _soundSmall.onStopped += PlaySoundSmall;
        }

        private void PlaySoundSmall(CrossFadeSource soundSource)
        {
            if (_isDestoryed)
                return;

            if (soundSource != null)
                soundSource.onStopped -= PlaySoundSmall;

            string name = GetRandomSound(_view.SmallSounds);
            if (!string.IsNullOrEmpty(name) && !_isDestoryed)
                StartCoroutine(PlaySoundSmallDelay(name));
        }

        private string GetRandomSound(List<string> sounds)
        {
            if (sounds.Count == 0)
                return string.Empty;

            // The integer Random.Range excludes its upper bound, so the index runs from 0 to Count
            // - 1.
            int count = Random.Range(0, sounds.Count);
            return sounds[count];
        }

        public void DoDestroy()
        {
            _isDestoryed = true;
            if (_soundMain != null)
            {
                // Only the main track is stopped; the one-shot sounds play out, but with their
                // handlers detached they do not restart a chain.
                _soundMain.Stop();
            }
            if (_soundSmall != null)
            {
                _soundSmall.onStopped -= PlaySoundSmall;
            }
            if (_soundLarge != null)
            {
                _soundLarge.onStopped -= PlaySoundLarge;
            }
            Destroy(gameObject);
        }

        /// <summary>
        /// Also set here so that destroying the GameObject by other means stops any chain step
        /// still pending.
        /// </summary>
        private void OnDestroy()
        {
            _isDestoryed = true;
        }
    }
}
