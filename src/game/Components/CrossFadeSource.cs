/*
 * Plays one clip through two child AudioSources so that a looping clip can crossfade into a fresh
 * copy of itself near its end. Each channel's output volume is the master Volume times a
 * per-channel factor kept in _channelsVolume. Update moves these values and UpdateVolume applies
 * them. Create or Init must run before Play, because Init builds the channels. Play starts the
 * clip on the current main channel, and Update then handles fades, stopping at the clip's end, and
 * the crossfade. Stop clears both channels and reports through onStopped, after a timer delay when
 * the source is pooled.
 */
namespace Assets.game.Components
{
    using System;
    using System.Collections.Generic;
    using Assets.game;
    using UnityEngine;

    public class CrossFadeSource : MonoBehaviour
    {
        #region PUBLIC

        /// <summary>
        /// Channel indices wrap modulo this count; for example, main index 1 gives next index 0.
        /// </summary>
        private const int channelsCount = 2;


        public float Volume;
        public AudioClip Clip;

        private Transform _cachedTransfrom;

        public bool IsPlaying;
        public LoopType LoopType;
        public bool IsPool { get; private set; }
        public float CrossFadeTime = 1;

        public Action<CrossFadeSource> onStopped;
        public Action<CrossFadeSource> onFaded;

        public bool IsMute;
        public float PlayTime;

        /// <summary>
        /// Index of the channel treated as main. Update reads it every frame, and in CrossFade mode
        /// it moves to the other channel once the main one stops.
        /// </summary>
        private int _indexMainChannel;

        /// <summary>
        /// Per-second rate for the per-channel factors, set in Play to 1 / CrossFadeTime. With
        /// CrossFadeTime 1, one factor falls from 1 to 0 while the other rises from 0 to 1 over the
        /// clip's last second.
        /// </summary>
        private float _deltaCrossFade;
        /// <summary>
        /// Signed per-second rate for the master Volume during a fade: positive fades in, negative
        /// fades out.
        /// </summary>
        private float _deltaFade;
        private bool _isFade;

        private List<AudioSource> _channels = new List<AudioSource>();
        private Dictionary<AudioSource, float> _channelsVolume = new Dictionary<AudioSource, float>();

        private Timer _timerStop;
        public float Pan;

        #endregion

        #region CALLBACKS

        public static CrossFadeSource Create(Transform parent, bool isPool)
        {
            GameObject parentBeat = new GameObject("source_Crossfade");
            parentBeat.transform.parent = parent;

            var beatSource = parentBeat.AddComponent<CrossFadeSource>();
            beatSource.Init(isPool);
            return beatSource;
        }

        public void Init(bool isPool)
        {
            this.IsPool = isPool;

            _cachedTransfrom = this.transform;

            for (int i = 0; i < channelsCount; i++)
            {
                GameObject go = new GameObject("source_" + i);
                go.transform.parent = _cachedTransfrom;
                AudioSource aSource = go.AddComponent<AudioSource>();

                _channels.Add(aSource);
                _channelsVolume[aSource] = 0;
            }
        }

        private int GetNextMainIndex()
        {
            return (_indexMainChannel + 1) % channelsCount;
        }

        private int NextIndex()
        {
            _indexMainChannel = (_indexMainChannel + 1) % channelsCount;
            return _indexMainChannel;
        }

        private int GetCurrentMainIndex()
        {
            return _indexMainChannel;
        }

        /// <summary>
        /// Set by FadeIn and FadeOut. If it is still clear when a fade-out reaches 0, Update calls
        /// Stop; if set, playback carries on silently.
        /// </summary>
        private bool _onlyFade;

        public void FadeIn(float time)
        {
            _isFade = true;
            _onlyFade = true;
            // For example, time 2 gives 0.5 per second, so Volume climbs from 0 to 1 in two
            // seconds. Volume itself is not reset, so the fade starts from the current value. Play
            // clears _isFade, so a fade requested before Play is dropped.
            _deltaFade = 1 / time;
        }

        public void FadeOut(float time)
        {
            _isFade = true;
            _onlyFade = true;
            _deltaFade = -1 / time;
        }


        public void Play()
        {
            // Both channels are cleared so that a copy left from an earlier crossfade does not
            // keep sounding.
            foreach (AudioSource source in _channels)
            {
                source.clip = null;
                source.Stop();
            }
            _deltaCrossFade = 1 / CrossFadeTime;

            IsPlaying = true;

            _isFade = false;

            // Playback starts on whichever channel is currently main, not always channel 0.
            int index = GetCurrentMainIndex();
            AudioSource aSource = _channels[index];

            _channelsVolume[aSource] = 1;

            aSource.clip = Clip;
            // Only Simple uses AudioSource's own looping; CrossFade loops by having Update start
            // the other channel instead.
            aSource.loop = LoopType == LoopType.Simple;
            aSource.mute = IsMute;
            aSource.panStereo = Pan;
            aSource.Play();
        }

        private void OnApplicationFocus(bool focusStatus)
        {
            // On regaining focus, if the source should be playing but its main channel has gone
            // quiet, Play restarts the clip from the beginning.
            if (IsPlaying)
            {
                if (focusStatus)
                {
                    var index = GetCurrentMainIndex();
                    var aSource = _channels[index];
                    if (!aSource.isPlaying)
                    {
                        Play();
                    }
                }
            }
        }

        public void Stop()
        {
            // This guard makes repeated calls no-ops, so onStopped fires at most once per
            // playback.
            if (!IsPlaying)
                return;

            foreach (AudioSource source in _channels)
            {
                source.Stop();
                source.clip = null;
            }

            Clip = null;
            IsPlaying = false;

            // Pooled sources report onStopped 1.5 seconds later. The null check keeps only one
            // pending timer.
            if (IsPool)
            {
                if (_timerStop == null)
                {
                    _timerStop = Timer.Create(1.5f,
                        delegate()
                        {
                            if (onStopped != null)
                            {
                                onStopped(this);
                            }


                            _timerStop = null;
                        }, true
                        );
                }
            }
            else
            {
                if (onStopped != null)
                {
                    onStopped(this);
                }
            }
        }

        public void Update()
        {
            // PlayTime is refreshed even when nothing is playing.
            int index = GetCurrentMainIndex();
            AudioSource aSource = _channels[index];

            PlayTime = aSource.time;

            if (!IsPlaying)
                return;

            float dtime = Time.deltaTime;

            if (_isFade)
            {
                // For example, Volume 0.9, _deltaFade 0.5 and dtime 0.3 give 1.05. That clamps to
                // 1, which ends the fade and fires onFaded. The clamp is what lets the exact
                // equality test succeed.
                Volume += _deltaFade * dtime;
                if (_deltaFade > 0)
                {
                    Volume = Mathf.Min(Volume, 1);
                    if (Volume == 1)
                    {
                        this._isFade = false;
                        if (onFaded != null)
                            onFaded(this);

                        _onlyFade = false;
                    }
                }
                else
                {
                    Volume = Mathf.Max(Volume, 0);
                    if (Volume == 0)
                    {
                        this._isFade = false;

                        if (onFaded != null)
                            onFaded(this);

                        // A fade-out that reaches zero stops playback only when it was not
                        // requested through FadeIn or FadeOut.
                        if (!_onlyFade)
                            Stop();
                        else
                            _onlyFade = false;

                    }
                }
            }

            if (LoopType == LoopType.Disable)
            {
                // Disable mode ends playback when the main channel finishes the clip on its own.
                if (!aSource.isPlaying)
                {
                    Stop();
                }
            }
            else if (LoopType == LoopType.CrossFade)
            {
                if (aSource.isPlaying)
                {
                    // The crossfade window opens CrossFadeTime seconds before the clip ends. For a
                    // 10 s clip with CrossFadeTime 1, from 9 s on the main factor falls while the
                    // other channel restarts the clip from the start and its factor rises, both at
                    // 1 / CrossFadeTime per second.
                    if (aSource.time > (aSource.clip.length - CrossFadeTime))
                    {
                        _channelsVolume[aSource] -= _deltaCrossFade * dtime;
                        _channelsVolume[aSource] = Mathf.Max(_channelsVolume[aSource], 0);

                        int nextIndex = GetNextMainIndex();

                        AudioSource nextSource = _channels[nextIndex];
                        // The next channel is started only once per window; on later frames only
                        // its factor rises.
                        if (!nextSource.isPlaying)
                        {
                            _channelsVolume[nextSource] = 0;

                            nextSource.clip = aSource.clip;
                            nextSource.Stop();

                            nextSource.panStereo = aSource.panStereo;
                            nextSource.Play();
                        }

                        _channelsVolume[nextSource] += _deltaCrossFade * dtime;
                        _channelsVolume[nextSource] = Mathf.Min(_channelsVolume[nextSource], 1);
                    }
                    else
                    {
                        // Outside the window the main factor climbs back toward 1. This finishes
                        // the rise of a channel that was promoted from next.
                        if (_channelsVolume[aSource] < 1)
                        {
                            _channelsVolume[aSource] += _deltaCrossFade * dtime;
                            _channelsVolume[aSource] = Mathf.Min(_channelsVolume[aSource], 1);
                        }
                    }
                }
                else
                {
                    // Once the main channel ends, the other channel, already playing, becomes
                    // main.
                    NextIndex();
                }
            }

            UpdateVolume();
        }

        /// <summary>
        /// Pushes the combined volume, plus IsMute and Pan, onto both channels, so changes to these
        /// fields apply on the next call.
        /// </summary>
        public void UpdateVolume()
        {
            foreach (AudioSource source in _channels)
            {
                source.volume = Volume * _channelsVolume[source];
                source.mute = IsMute;
                source.panStereo = Pan;
            }
        }

        public void Despose()
        {
            // Drops any pending pooled-stop timer so it is no longer held here.
            if (_timerStop != null)
            {
                _timerStop.Dispose();
            }

            _timerStop = null;
        }

        #endregion
    }
}
