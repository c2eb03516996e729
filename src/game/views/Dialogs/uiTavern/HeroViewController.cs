/*
 * Shows one hero's model in the tavern. LoadHero instantiates the prefab for the hero's current
 * level, keeps the Root's visibility across reloads, enables any "HighLevel" node at maximum
 * level, and blacks out heroes not bought or whose requirement fails. The animation methods pause
 * the idle timer and set an Animator trigger through SetTrigger, which also records the current
 * state. RandomIdleAnimations starts or resumes a timer whose AnimateIdle callback picks a random
 * idle trigger. Init must run before the other methods.
 */
using System.Collections.Generic;
using Assets.framework.models.heroes;
using Assets.game.modelsView.heroes;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Dialogs.uiTavern
{
    public class HeroViewController : MonoBehaviour
    {
        public GameObject SelectedLight;
        public BoxCollider Collider;
        public UIDragCamera DragCamera;

        [HideInInspector]
        public GameObject HeroViewGo;

        /// <summary>
        /// Idle triggers that AnimateIdle picks from at random.
        /// </summary>
        private readonly List<string> _states = new List<string> { "Idle_1", "Idle_2", "Idle_3" };
        private Hero _hero ;
        private HeroView _heroView;
        private StateManager _stateManager;
        private GameObject _heroRoot;
        private Animator _animator;
        private Timer _timer;
        private int _time;
        private bool _selectedLightEnbled;
        /// <summary>
        /// Last trigger set, so SetTrigger can reset it and RandomIdleAnimations can tell idle
        /// states from action states.
        /// </summary>
        private string _currentState = "Default";

        public void Init(StateManager stateManager, Hero hero)
        {
            _hero = hero;
            _heroView = stateManager.Views.HeroesView[hero.Id];
            _stateManager = stateManager;
            LoadHero();
        }

        /// <summary>
        /// On a reload the old Root's visibility is read before the old object is destroyed, so a
        /// hidden hero stays hidden on the new prefab.
        /// </summary>
        public void LoadHero()
        {
            var visibility = true;
            if (HeroViewGo != null)
            {
                visibility = _heroRoot.activeSelf;
                Destroy(HeroViewGo);
            }
            var heroViewPrefab = _heroView.Levels[_hero.CurrentLevel.Id].HeroView;
            HeroViewGo = _stateManager.Display.AddChild(gameObject, heroViewPrefab);
            // The prefab needs a direct child named "Root"; without it this line throws.
            _heroRoot = HeroViewGo.transform.FindChild("Root").gameObject;
            _heroRoot.SetActive(visibility);
            if (!_hero.CheckUpgrade())
            {
                HighLevelEnabled(HeroViewGo.transform);
            }
            _animator = HeroViewGo.GetComponent<Animator>();
            // Heroes not bought or with a failing requirement lose their particles and have every
            // sprite tinted black.
            if (!_hero.Requirement.Check() || !_hero.Bought)
            {
                SetParticleActive(HeroViewGo, false);
                SetRenderColor(HeroViewGo, new Color(0, 0, 0, 255));
            }
        }

        public void HideHero()
        {
            _heroRoot.SetActive(false);
            // Remembers whether the light was on, so ShowHero can restore it; before any HideHero
            // call ShowHero turns the light off.
            _selectedLightEnbled = SelectedLight.activeInHierarchy;
            SelectedLight.SetActive(false);
        }

        public void ShowHero()
        {
            _heroRoot.SetActive(true);
            SelectedLight.SetActive(_selectedLightEnbled);
        }

		public void RandomIdleAnimations()
		{
            // Random.Range with ints excludes the maximum, so _time is 0 to 19. The timer is
            // created only once. Later calls resume it only after an action trigger such as Run,
            // Gain, Sleep or Ready, not while idle or Default.
            _time = UnityEngine.Random.Range(0, 20);
            if (_timer == null)
            {
                SetTrigger("Default");
                _timer = Timer.Create(_time, AnimateIdle, false);
            }
            else if (!_states.Contains(_currentState) && _currentState != "Default")
            {
                SetTrigger("Default");
                _timer.Resume();
            }
		}

        public void FindMatchAnimation()
        {
            if (_timer != null)
            {
                _timer.Pause();
            }
            SetTrigger("Run"); 
        }

        public void UpgradeAnimation()
        {
            if (_timer != null)
            {
                _timer.Pause();
            }
            SetTrigger("Gain");  
        }

        public void CooldownAnimation()
        {
            if (_timer != null)
            {
                _timer.Pause();
            }
            SetTrigger("Sleep"); 
        }

        public void FindMatchWaitAnimation()
        {
            if (_timer != null)
            {
                _timer.Pause();
            }
            SetTrigger("Ready"); 
        }

        /// <summary>
        /// Resets the previous trigger before setting the new one, so an Animator trigger that was
        /// never consumed cannot fire later. Without an animator the state is not recorded.
        /// </summary>
        public void SetTrigger(string trigger)
        {
            if (_animator == null)
            {
                return;
            }
            _animator.ResetTrigger(_currentState);
            _currentState = trigger;
            _animator.SetTrigger(_currentState);
        }

        /// <summary>
        /// Depth-first search that activates every node named "HighLevel" and does not descend
        /// below one.
        /// </summary>
        private void HighLevelEnabled(Transform trans)
        {
            if (trans.name == "HighLevel")
            {
                trans.gameObject.SetActive(true);
                return;
            }
            for (int i = 0; i < trans.childCount; i++)
            {
                Transform child = trans.GetChild(i);
                HighLevelEnabled(child);
            }
        }

        private void SetRenderColor(GameObject go, Color color)
        {
            SpriteRenderer[] renderers = go.GetComponentsInChildren<SpriteRenderer>(true);
            foreach (var rend in renderers)
            {
                rend.color = color;
            }
        }

        private void SetParticleActive(GameObject go, bool state)
        {
            ParticleSystem[] particles = go.GetComponentsInChildren<ParticleSystem>(true);
            foreach (var particle in particles)
            {
                particle.gameObject.SetActive(state);
            }
        }

        /// <summary>
        /// Skips a tick while the object is inactive. If the animator is missing, it disposes the
        /// timer so idle ticks stop.
        /// </summary>
        private void AnimateIdle()
        {
            if (_animator != null)
            {
                if (!gameObject.activeInHierarchy)
                {
                    return;
                }
                _time = UnityEngine.Random.Range(10, 30);
                SetTrigger(_states[UnityEngine.Random.Range(0, _states.Count)]);
            }
            else if (_timer != null)
            {
                _timer.Dispose();
            }
        }

        public void SetActiveLight(bool state)
        {
            SelectedLight.SetActive(state);
        }

        /// <summary>
        /// Disposes the idle timer so AnimateIdle is not called after destruction.
        /// </summary>
        private void OnDestroy()
        {
            if (_timer != null)
            {
                _timer.Dispose();
            }
        }
    }
}
