/*
 * Plays game audio through three separate paths, with clips looked up in the state manager's
 * AudioView and loaded by AssetManager. Music alternates between two main channels, so a new track
 * can start on one while the other stops or fades. Effects take CrossFadeSource objects from a
 * free pool into a busy pool and return them when they stop. Atmosphere sounds are child objects
 * kept by name. Awake builds the channels and Init must be called before any play, stop or mute
 * call, since those read _stateManager. The file also holds a sprite-by-name lookup and a TextMesh
 * localizer.
 */
namespace Assets.game.Components
{
    using Assets.AssetLib;
    using Assets.game.logger;
    using Assets.game.modelsView.content;
    using Assets.game.stateManager;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class SoundManagerCustom : MonoBehaviour
    {
        /// <summary>
        /// Applies to the main channels. It is saved as the inverted "music" setting, so true here
        /// is stored as false.
        /// </summary>
        public bool IsMuteSound { get; private set; }

        public bool IsMuteFxSound { get; private set; }

        /// <summary>
        /// The main channel index cycles 0, 1, 0, … through GetNextMainIndex.
        /// </summary>
        private const int ChannelsCount = 2;

        private StateManager _stateManager;
        /// <summary>
        /// PlayFxSound moves a source from the free list to the busy list, and ReleaseFxSound moves
        /// it back.
        /// </summary>
        private readonly List<CrossFadeSource> _poolFreeSoundSource = new List<CrossFadeSource>();
        private readonly List<CrossFadeSource> _poolBusySoundSource = new List<CrossFadeSource>();
        private readonly List<CrossFadeSource> _mainChannels = new List<CrossFadeSource>();

        public GameObject soundPlace;
        public GameObject sfxPlace;
        public GameObject AtmospherePlace;
        private int _indexMainChannel;
        private float _mainVolume = 1F;
        /// <summary>
        /// Only LoadSound fills this cache, and GetAudioClip reads it without adding clips loaded
        /// on demand.
        /// </summary>
        private Dictionary<string, AudioClip> _audioClips = new Dictionary<string, AudioClip>();
        /// <summary>
        /// A name's presence here is what counts as "playing" for IsPlaySoundAtmosphere, regardless
        /// of the controller's own state.
        /// </summary>
        private readonly Dictionary<string, SoundAtmosphereController> _atmosphereSounds = new Dictionary<string, SoundAtmosphereController>();

        /// <summary>
        /// Set in Awake, so the most recently awoken manager is the one returned.
        /// </summary>
        public static SoundManagerCustom Instance;

        private float accum;
        private int frames;
        private GUIStyle style;
        private Rect startRect = new Rect(10f, 10f, 1000f, 70f);
        public bool updateColor = true;
        public bool allowDrag = true;
        public float frequency = 0.5f;
        public int nbDecimal = 1;
        private Color color = Color.white;
        private string sFPS = string.Empty;

        /// <summary>
        /// soundPlace must be assigned in the inspector, because both main channels are created
        /// under it before any Init call.
        /// </summary>
        private void Awake()
        {
            Instance = this;

            for (var i = 0; i < ChannelsCount; ++i)
            {
                var channel = CrossFadeSource.Create(soundPlace.transform, false);
                _mainChannels.Add(channel);
            }
            _indexMainChannel = 0;
        }

        /// <summary>
        /// The settings store whether sound is enabled, so each mute flag is the negation of the
        /// stored value.
        /// </summary>
        public void Init(StateManager stateManager)
        {
            _stateManager = stateManager;
            IsMuteSound = !_stateManager.Player.Settings.GetBool("music", false);
            IsMuteFxSound = !_stateManager.Player.Settings.GetBool("sounds", false);
        }

        public void LoadSound()
        {
            // Preloading runs only on devices reporting more than 512 MB of system memory;
            // elsewhere every clip loads on demand. The value returned by LoadAsset is stored
            // through an as-cast, so a non-AudioClip result is cached as null.
            if (SystemInfo.systemMemorySize > 512)
            {
                foreach (var audio in _stateManager.Views.AudioView)
                {
                    var clip = AssetManager.LoadAsset(audio.Value.Clip, audio.Value.Path, audio.Value.Extension, audio.Value.Source, typeof(AudioClip), (obj) =>
                    {
                    }) as AudioClip;

                    _audioClips[audio.Key] = clip;
                }
            }
        }

        /// <summary>
        /// An unknown key returns without calling onCallback, so that play request is silently
        /// dropped. A cached clip calls back immediately. Otherwise the callback runs whenever
        /// AssetManager delivers the clip, and param is passed through unchanged so the handler
        /// knows what to do with it.
        /// </summary>
        private void GetAudioClip(string key, Dictionary<string, object> param, Action<Dictionary<string, object>, AudioClip> onCallback)
        {
            if (!_stateManager.Views.AudioView.Exist(key))
            {
                return;
            }

            if (_audioClips.ContainsKey(key))
            {
                if (onCallback != null) onCallback(param, _audioClips[key]);
            }
            else
            {
                var audioView = _stateManager.Views.AudioView[key];
                AssetManager.LoadAsset(audioView.Clip, audioView.Path,
                    audioView.Extension, audioView.Source, typeof(AudioClip),
                    (clip) =>
                    {
                        if (onCallback != null) onCallback(param, clip as AudioClip);
                    });
            }
        }

        private int GetNextMainIndex()
        {
            // Advances and returns the new index, for example 0 → 1 and 1 → 0.
            _indexMainChannel = (_indexMainChannel + 1)%ChannelsCount;
            return _indexMainChannel;
        }

        private int GetCurrentMainIndex()
        {
            return _indexMainChannel;
        }

        /// <summary>
        /// Creates one controller per name under AtmospherePlace, so repeat calls for a playing
        /// name do nothing.
        /// </summary>
        public void PlaySoundAtmosphere(string soundName)
        {
            if (IsPlaySoundAtmosphere(soundName)) return;
            var soundObject = new GameObject(soundName);
            var transform = soundObject.transform;
            transform.parent = AtmospherePlace.transform;
            transform.localPosition = Vector3.zero;
            transform.localScale = Vector3.one;
            var controller = soundObject.AddComponent<SoundAtmosphereController>();
            controller.Init(_stateManager, soundName);
            _atmosphereSounds[soundName] = controller;
            controller.Play();
        }

        public bool IsPlaySoundAtmosphere(string soundName)
        {
            return _atmosphereSounds.ContainsKey(soundName);
        }

        public void StopSoundAtmosphere(string soundName)
        {
            // The entry is removed before destroying so the name counts as stopped at once. The
            // null check also catches a controller object Unity has already destroyed.
            if (IsPlaySoundAtmosphere(soundName))
            {
                var sound = _atmosphereSounds[soundName];
                _atmosphereSounds.Remove(soundName);
                if (sound != null)
                {
                    sound.DoDestroy();
                }
            }
        }

        public void StopAllSoundAtmosphere()
        {
            // Keys are copied first because removing from the dictionary while enumerating it
            // would throw.
            var keys = new List<string>(_atmosphereSounds.Keys);
            foreach (var key in keys)
            {
                var sound = _atmosphereSounds[key];
                _atmosphereSounds.Remove(key);
                if (sound != null)
                {
                    sound.DoDestroy();
                }
            }
        }

        /// <summary>
        /// Switches tracks without a fade: it stops the current channel and starts the clip on the
        /// other one, which becomes current. For example, with index 0, channel 0 stops, channel 1
        /// plays, and the index is now 1.
        /// </summary>
        private void OnGetAudioPlaySound(Dictionary<string, object> param, AudioClip audioClip)
        {
            var id = (string)param["id"];
            var loopType = (LoopType)(int)param["loop_type"];
            var volume = (float)param["volume"];
            var view = _stateManager.Views.AudioView[id];
            var currentIndex = GetCurrentMainIndex();
            var nextIndex = GetNextMainIndex();

            _mainChannels[currentIndex].Stop();
            _mainChannels[nextIndex].Clip = audioClip;
            _mainChannels[nextIndex].LoopType = loopType;
            // A negative volume, the default -1 from PlaySound, selects the view's base volume.
            _mainChannels[nextIndex].Volume = (volume < 0) ? view.VolumeBase : volume;
            _mainChannels[nextIndex].IsMute = IsMuteSound;
            _mainChannels[nextIndex].Play();
        }

        public void PlaySound(string soundName, LoopType loopType = LoopType.CrossFade, float volume = -1)
        {
            var param = new Dictionary<string, object>
            {
                {"id", soundName},
                {"loop_type", loopType},
                {"volume", volume}
            };
            GetAudioClip(soundName, param, OnGetAudioPlaySound);
        }

        private CrossFadeSource GetMainSource()
        {
            var currentIndex = GetCurrentMainIndex();
            return _mainChannels[currentIndex];
        }

        public AudioClip GetMainClipPlay()
        {
            return GetMainSource().Clip;
        }

        /// <summary>
        /// Starts the new clip at volume 0 on the other channel and fades it in while the current
        /// one fades out over the same time. The index moves to the new channel, so a second call
        /// soon after reuses the channel that is still fading out.
        /// </summary>
        public void CrossFadePlaySound(AudioClip clip, LoopType loopType = LoopType.None, float time = 1)
        {
            var currentIndex = GetCurrentMainIndex();
            var nextIndex = GetNextMainIndex();

            _mainChannels[nextIndex].Clip = clip;
            _mainChannels[nextIndex].LoopType = loopType;
            _mainChannels[nextIndex].Volume = 0;
            _mainChannels[nextIndex].IsMute = IsMuteSound;
            _mainChannels[nextIndex].Play();

            _mainChannels[nextIndex].FadeIn(time);
            _mainChannels[currentIndex].FadeOut(time);
        }

        /// <summary>
        /// Acts on the current main channel only.
        /// </summary>
        public void SoundFadeOut(float time)
        {
            var currentIndex = GetCurrentMainIndex();
            _mainChannels[currentIndex].FadeOut(time);
        }

        public void SoundFadeIn(float time)
        {
            var currentIndex = GetCurrentMainIndex();
            _mainChannels[currentIndex].FadeIn(time);
        }

        /// <summary>
        /// The loop type and fade time travel in the dictionary to OnGetAudioCrossFadePlaySound,
        /// because the clip may arrive later.
        /// </summary>
        public void CrossFadePlaySound(string soundName, LoopType loopType = LoopType.None, float time = 1)
        {
            var param = new Dictionary<string, object>
            {
                {"id", soundName},
                {"loop_type", loopType},
                {"time", time}
            };
            GetAudioClip(soundName, param, OnGetAudioCrossFadePlaySound);
        }

        private void OnGetAudioCrossFadePlaySound(Dictionary<string, object> param, AudioClip audioClip)
        {
            var loopType = (LoopType)(int)param["loop_type"];
            var time = (float)param["time"];
            CrossFadePlaySound(audioClip, loopType, time);
        }

        /// <summary>
        /// Updates both main channels and persists the choice, so Init must have set _stateManager.
        /// </summary>
        public void SetMuteSound(bool isMute = true)
        {
            IsMuteSound = isMute;
            foreach (var channel in _mainChannels)
            {
                channel.IsMute = IsMuteSound;
            }
            _stateManager.Player.Settings.SetValue("music", !IsMuteSound);
        }

        /// <summary>
        /// Only busy sources are changed. Free sources are muted on release and take the current
        /// flag again in OnGetClipPlayFxSound when reused.
        /// </summary>
        public void SetMuteFxSound(bool isMute = true)
        {
            IsMuteFxSound = isMute;
            foreach (var channel in _poolBusySoundSource)
            {
                channel.IsMute = IsMuteFxSound;
            }
            _stateManager.Player.Settings.SetValue("sounds", !IsMuteFxSound);
        }

        /// <summary>
        /// Matches by clip name against the view's Clip, so any busy or main source holding that
        /// clip counts, whichever key loaded it.
        /// </summary>
        public bool CheckIfPlaying(string soundName)
        {
            if (!_stateManager.Views.AudioView.Exist(soundName))
            {
                GameLogger.LogError("AudioView not exist - " + soundName);
                return false;
            }
            var view = _stateManager.Views.AudioView[soundName];
            foreach (var source in _poolBusySoundSource)
            {
                if (source.Clip != null && view.Clip == source.Clip.name)
                {
                    return true;
                }
            }
            foreach (var source in _mainChannels)
            {
                if (source.Clip != null && view.Clip == source.Clip.name)
                {
                    return true;
                }
            }
            return false;
        }

        public void StopSound(string soundName)
        {
            if (!_stateManager.Views.AudioView.Exist(soundName))
            {
                GameLogger.LogError("AudioView not exist - " + soundName);
                return;
            }

            var view = _stateManager.Views.AudioView[soundName];
            var sources = new List<CrossFadeSource>();
            // Matching sources are collected first because ReleaseFxSound removes them from the
            // busy list being scanned.
            for (int i = 0; i < _poolBusySoundSource.Count; i++)
            {
                if (_poolBusySoundSource[i].Clip != null && view.Clip == _poolBusySoundSource[i].Clip.name)
                {
                    sources.Add(_poolBusySoundSource[i]);
                }
            }
            foreach (var source in sources)
            {
                ReleaseFxSound(source);
            }

            // Main channels are stopped in place and the current index is left unchanged.
            foreach (var source in _mainChannels)
            {
                if (source.Clip != null && view.Clip == source.Clip.name)
                {
                    source.Stop();
                }
            }
        }

        public void StopAllFxSounds()
        {
            StopAllSoundAtmosphere();
            // The busy list is copied because each ReleaseFxSound call removes from it.
            var sources = new List<CrossFadeSource>();
            for (int i = 0; i < _poolBusySoundSource.Count; i++)
            {
                sources.Add(_poolBusySoundSource[i]);
            }
            foreach (var source in sources)
            {
                ReleaseFxSound(source);
            }
        }

        /// <summary>
        /// Channels that never received a clip are skipped.
        /// </summary>
        public void StopMainSounds()
        {
            foreach (var source in _mainChannels)
            {
                if (source.Clip != null)
                {
                    source.Stop();
                }
            }
        }

        /// <summary>
        /// Left and Right pan halfway to each side, and any other type stays centred.
        /// </summary>
        private float GetPanForChannelType(ChannelType type)
        {
            switch (type)
            {
                case ChannelType.Left:
                    return -.5F;
                case ChannelType.Right:
                    return .5F;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Returns null when the key is unknown, when the view is IsOne and any busy source holds
        /// the clip, or when the same clip is playing and has run less than DelayToPlayAgain.
        /// Otherwise it reserves a source in the busy list and returns it at once, even though its
        /// clip and settings are only set in OnGetClipPlayFxSound.
        /// </summary>
        public CrossFadeSource PlayFxSound(string soundName, ChannelType type = ChannelType.Center, LoopType loopType = LoopType.None, float volume = -1, float fadeTime = 1)
        {
            if (!_stateManager.Views.AudioView.Exist(soundName))
            {
                GameLogger.Log("AudioView not exist - " + soundName);
                return null;
            }
            var view = _stateManager.Views.AudioView[soundName];
            if (view.IsOne)
            {
                for (var i = 0; i < _poolBusySoundSource.Count; i++)
                {
                    if (_poolBusySoundSource[i].Clip != null && view.Clip == _poolBusySoundSource[i].Clip.name)
                    {
                        return null;
                    }
                }
            }

            // For example, with DelayToPlayAgain 0.3, a matching source playing for 0.2 blocks the
            // request, while at 0.4 a second source is used.
            foreach (var source in _poolBusySoundSource)
            {
                if (source.Clip != null && view.Clip == source.Clip.name
                    && source.PlayTime < view.DelayToPlayAgain
                    && source.IsPlaying)
                {
                    return null;
                }
            }

            CrossFadeSource channel;

            if (_poolFreeSoundSource.Count > 0)
            {
                channel = _poolFreeSoundSource[0];
                _poolBusySoundSource.Add(channel);
                _poolFreeSoundSource.Remove(channel);
            }
            else
            {
                // With no free source, a new one is created under sfxPlace, so the pool grows to
                // the largest number of effects played at once.
                channel = CrossFadeSource.Create(sfxPlace.transform, true);
                _poolBusySoundSource.Add(channel);
            }

            // Recorded so time spent loading the clip counts toward the view's DelayToPlay.
            var initTime = Time.time;
            var param = new Dictionary<string, object>
            {
                {"id", soundName},
                {"channel", channel},
                {"loop_type", loopType},
                {"volume", volume},
                {"fadeTime", fadeTime},
                {"type", type},
                {"initTime", initTime}
            };
            GetAudioClip(soundName, param, OnGetClipPlayFxSound);

            return channel;
        }

        private void OnGetClipPlayFxSound(Dictionary<string, object> param, AudioClip audioClip)
        {
            var loopType = (LoopType)(int)param["loop_type"];
            var channel = (CrossFadeSource)param["channel"];
            var volume = (float)param["volume"];
            var fadeTime = (float)param["fadeTime"];
            var initTime = (float)param["initTime"];
            var type = (ChannelType)(int)param["type"];
            var id = (string) param["id"];
            var view = _stateManager.Views.AudioView[id];
            channel.Clip = audioClip;
            channel.LoopType = loopType;
            channel.Volume = (volume < 0) ? view.VolumeBase : volume;
            channel.IsMute = IsMuteFxSound;
            channel.CrossFadeTime = fadeTime;
            channel.Pan = GetPanForChannelType(type);
            // For example, with DelayToPlay 1 and a load taking 0.25 seconds, the coroutine waits
            // the remaining 0.75. A cached clip gives 0 and the full second.
            var time = Time.time - initTime;
            if (view.DelayToPlay > time)
            {
                StartCoroutine(DelayedPlayFxSound(channel, view.DelayToPlay - time));
            }
            else
            {
                channel.Play();
                // Subscribing after Play makes the source return to the free pool once it stops.
                channel.onStopped += ReleaseFxSound;
            }
        }

        private IEnumerator DelayedPlayFxSound(CrossFadeSource channel, float delay)
        {
            yield return new WaitForSeconds(delay);
            channel.Play();
            channel.onStopped += ReleaseFxSound;
        }

        /// <summary>
        /// Clearing onStopped keeps a reused source from releasing itself again through an old
        /// subscription, and muting it leaves a free source silent.
        /// </summary>
        private void ReleaseFxSound(CrossFadeSource source)
        {
            source.Stop();
            source.Despose();
            source.onStopped = null;
            source.IsMute = true;
            _poolFreeSoundSource.Add(source);
            _poolBusySoundSource.Remove(source);
        }

        private void OnDestroy()
        {
            // All sources from the three lists are gathered so each one is disposed once when the
            // manager is destroyed.
            var sources = new List<CrossFadeSource>(_mainChannels);
            sources.AddRange(_poolBusySoundSource);
            sources.AddRange(_poolFreeSoundSource);
            foreach (var source in sources)
            {
                source.Despose();
            }
        }
    }




    public class SpriteAtlasController : MonoBehaviour
    {
        public List<Sprite> Sprites = new List<Sprite>();

        private Dictionary<string, Sprite> _atlas = new Dictionary<string, Sprite>(); 


        /// <summary>
        /// Linear search over Sprites returning the first with that name, or null when none
        /// matches.
        /// </summary>
        public Sprite GetSprite(string name)
        {
            foreach (var sprite in Sprites)
            {
                if (sprite.name == name)
                {
                    return sprite;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Sets the TextMesh text from LocalizationKey on Awake and again on every
    /// Localization.onLocalize event. It does nothing while TextMesh is unassigned.
    /// </summary>
    class TextMeshLocalizationController : MonoBehaviour
    {
        public TextMesh TextMesh;
        public string LocalizationKey;

        public void Awake()
        {
            OnLocalize();
            Localization.onLocalize += OnLocalize;
        }

        private void OnLocalize()
        {
            if (TextMesh != null)
            {
                TextMesh.text = Localization.Get(LocalizationKey, string.Empty);
            }
        }
    }
}
