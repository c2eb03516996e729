/*
 * Drives one city citizen whose sprite object is paired with a separate NavMeshAgent object. Init
 * must run once before anything else. An outside caller then runs Step each frame: Step runs or
 * picks a job, copies the agent's x and z into the sprite's x and y, and re-sorts the sprites by
 * height. Clicks, presses and drags pause the citizen by setting IsDead. A throw then ends in a
 * drop, an inertial slide, a fall into the water zone or an off-screen death, and AfterDeath
 * schedules a respawn. SimulateLife fast-forwards the same Step loop without the nav agent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Assets.NavCitizens.CityManager.Citizen
{
    public class CitizenController : MonoBehaviour
    {

        private const float CellSpriteOrderOffset = 200f;

        public NavMeshAgent NavAgent;
        public GameObject NavAgentGo;

        public SpriteRenderer BodySprite;
        public SpriteRenderer HatSprite;
        public CitizenJob CurrentJob;

        /// <summary>
        /// While set, the input handlers and UpdatePosition do nothing.
        /// </summary>
        public bool Hidden;

        public SpriteRenderer UmbrellaSprite;

        public List<Sprite> HeadSprites;
        public List<Sprite> BodySprites;

        private Assets.game.stateManager.StateManager _stateManager;

        private SpriteRenderer[] _sprites;
        /// <summary>
        /// Each child sprite's sorting order as captured in Init. Later orders are this value plus
        /// one shared offset, so the parts keep their layering relative to each other.
        /// </summary>
        private Dictionary<SpriteRenderer, int> _initialSortOrders;

        /// <summary>
        /// Job types left out of the random draw in GetAJob.
        /// </summary>
        private List<string> _uniqueJobs;

        private Animator _animator;

        private Transform _cachedTransform;
        public Transform CachedAgentTransform { get; private set; }

        private Vector3 _targetPosition;
        /// <summary>
        /// Sprite-space position taken from the agent: agent x becomes sprite x, agent z becomes
        /// sprite y, and z is zero.
        /// </summary>
        private Vector3 _updatePosVector;
        /// <summary>
        /// Position of cell 0. Its z plus 70 is the reference height for the sorting order.
        /// </summary>
        private Vector3 _firstCellPos;

        /// <summary>
        /// Fixed time step that UpdatePosition uses while simulating. SimulateLife sets it to 0.1.
        /// </summary>
        private float _simulationTimeStep;
        private float _speed;

        private float _sortingStep;
        private float _sortingForBuildingsOffset;

        /// <summary>
        /// While true, nav agent calls are skipped and UpdatePosition moves the citizen by hand
        /// toward _targetPosition.
        /// </summary>
        private bool _isSimulation;

        public CitizenAction State { get; private set; }
        /// <summary>
        /// Only Die and Hide are registered in Init, so SetState must be given one of those two
        /// actions or the lookup fails.
        /// </summary>
        private readonly Dictionary<CitizenAction, System.Func<Vector3, bool>> _states = new Dictionary<CitizenAction, System.Func<Vector3, bool>>();

        protected bool IsEnemy;
        public Assets.game.modelsView.citizens.CitizensView CitizensView { get; private set; }

        public CityManager CityManager { get; private set; }

        private UIRoot _uiRoot;

        protected bool IsDying;

        protected bool IsDrag;

        protected bool Pick;

        protected bool IsClicked;

        protected Vector3 PreDragFlightStartPosition = Vector3.zero;
        protected Vector3 PreDragFlightEndPosition = Vector3.zero;

        /// <summary>
        /// Sum of drag deltas since the press. On release without a pick or drag, a negative y here
        /// means a plain drop.
        /// </summary>
        protected Vector2 DeltaPickFlight;

        protected float CurrentLerpTime;

        private Vector2 _checkPressPosition = Vector2.zero;

        protected float LerpTime = 0.5f;

        /// <summary>
        /// Limits sorting updates to once every 0.5 s unless the update is forced. The value counts
        /// down by frame time.
        /// </summary>
        protected float SortOrderUpdateTimer = 0f;

        /// <summary>
        /// Set when a drop lands outside the allowed bounds, and consumed at once in
        /// OnCitizenDropEnd.
        /// </summary>
        private bool _playOnDeath;

        /// <summary>
        /// A citizen spawned falling ignores its first OnCitizenDropEnd apart from clearing this
        /// flag.
        /// </summary>
        private bool _isFalling;

        /// <summary>
        /// Call this only once per citizen: the state handlers are added with Dictionary.Add, which
        /// rejects duplicate keys. It subscribes to CityManager.OnAirBuilding, caches the child
        /// sprites and the agent transform, and sets the sorting constants.
        /// </summary>
        public void Init(GameObject navGo, Assets.game.stateManager.StateManager stateManager, CityManager cityManager, bool isEnemy, bool isFalling = false)
        {
            
            CityManager = cityManager;
            CityManager.OnAirBuilding += OnAirBuilding;
            IsEnemy = isEnemy;
            _stateManager = stateManager;
            CitizensView = _stateManager.Views.CitizensView;
            _firstCellPos = CityManager.CellToVector3(0);
            _sortingStep = 0.7f;
            _sortingForBuildingsOffset = -75f;

            _uniqueJobs = new List<string>{"build", "guard_walk", "guard_enemy_walk", "builder_walk", "talk", "listen", "engineer_walk", "mage_ice_walk", "panic_run_out_from_cell", "panic_run_free"};

            _initialSortOrders = new Dictionary<SpriteRenderer, int>();
            // Passing true includes inactive children, such as a hidden umbrella, so they are
            // re-sorted too.
            _sprites = GetComponentsInChildren<SpriteRenderer>(true);
            foreach (var sprite in _sprites)
                _initialSortOrders.Add(sprite, sprite.sortingOrder);

            NavAgentGo = navGo;
            NavAgent = NavAgentGo.GetComponent<NavMeshAgent>();

            CachedAgentTransform = NavAgentGo.transform;
            _targetPosition = Vector3.zero;
            _updatePosVector = Vector3.zero;

            _speed = 0f;
            _simulationTimeStep = 1f;

            _cachedTransform = transform;
            _animator = GetComponent<Animator>();

            _states.Add(CitizenAction.Die, Die);
            _states.Add(CitizenAction.Hide, Hide);

            _uiRoot = NGUITools.FindInParents<UIRoot>(transform.parent);

            _isFalling = isFalling;

            if(_isFalling)
            {
                // A falling citizen starts on the first state of the drop trigger directly instead
                // of a random one.
                SetAnimationState(_stateManager.Views.CitizensView.AnimationStateTriggers["drop"].States[0]);
            }

            // The umbrella is tinted and shown only when the current screen is the main screen and
            // it is raining. _isRaining then decides the umbrella's visibility each time GetAJob
            // runs.
            var curScreen = stateManager.Display.CurrentScreen as Assets.game.views.UiMainScreenView;
            if (curScreen != null && UmbrellaSprite != null)
            {
                if (curScreen.IsRain)
                {
                    this.UmbrellaSprite.color = new Color(0.2941176f, 0.7921569f, 1f);
                    this.UmbrellaSprite.gameObject.SetActive(true);
                    this.UmbrellaSprite.enabled = true;

                    _isRaining = true;
                }
            }
            
        }
        
        /// <summary>
        /// Ends the current job when its target buildings include the building that CityManager
        /// reports as on air.
        /// </summary>
        private void OnAirBuilding()
        {
            
            if (CurrentJob != null)
            {
                if(CurrentJob.GetTargetBuildings().Contains(CityManager.CurrentOnAirBuildingView.BuildingTemplate.Id))
                {
                    CurrentJob.ManualFinish();
                }
            }

        }
        
        
        /// <summary>
        /// Replaces CurrentJob without finishing the old one, so callers call ManualFinish first
        /// where needed.
        /// </summary>
        public void CreateJob(string jobType)
        {
            CurrentJob = new CitizenJob(this);
            CurrentJob.Init(_stateManager.Views.CitizensView, jobType, Vector3.zero);
        }
        /// <summary>
        /// Switches to the panic_run_out_from_cell job unless the citizen already has it, so a
        /// running panic job is not restarted.
        /// </summary>
        public void CellRunOut()
        {
            if(CurrentJob != null)
            {
                if(CurrentJob.JobType != "panic_run_out_from_cell")
                {
                    CurrentJob.ManualFinish();
                    CreateJob("panic_run_out_from_cell");
                }
            }
            else
            {
                CreateJob("panic_run_out_from_cell");
            }
        }

        /// <summary>
        /// Picks a job in priority order: panic in town, then a needed builder, then a random
        /// choice. Random.Range(0, 100) gives 0 to 99. Values 81 to 99 (19%) pick any job type
        /// outside _uniqueJobs, 61 to 80 (20%) pick a storage carry job, and 0 to 60 (61%) pick a
        /// plain carry job.
        /// </summary>
        protected virtual void GetAJob()
        {
            if (CurrentJob != null)
            {
                CurrentJob.ManualFinish();
            }
            if(CityManager.PanicInTown)
            {
                CreateJob("panic_run_free");
            }
            else
            {
            
            if (CityManager.BuildersNeeded > 0)
            {
                CreateJob("build");
                    if (UmbrellaSprite != null)
                    {
                        UmbrellaSprite.enabled = _isRaining;
                    }
                // Decrementing lets each needed builder be claimed by exactly one citizen.
                CityManager.BuildersNeeded--;
            }
            else
            {
                    if (UmbrellaSprite != null)
                    {
                        UmbrellaSprite.enabled = _isRaining;
                    }
                var jobProb = Random.Range(0, 100);
                if (jobProb > 80)
                {
                    var selectedJobs = new List<string>();
                    foreach (var jobType in _stateManager.Views.CitizensView.CitizenJobTypes.GetKeys())
                    {
                        if (!_uniqueJobs.Contains(jobType))
                        {
                            selectedJobs.Add(jobType);
                        }
                    }

                    var rand = Random.Range(0, selectedJobs.Count);
                    CreateJob(selectedJobs[rand]);
                }
                else if(jobProb > 60 && jobProb <= 80)
                {
                    var selectedJobs = new List<string> { "carry_food_storage", "carry_gold_storage" };
                    var rand = Random.Range(0, selectedJobs.Count);
                    CreateJob(selectedJobs[rand]);
                }
                else
                {
                    var selectedJobs = new List<string> { "carry_food", "carry_gold" };
                    var rand = Random.Range(0, selectedJobs.Count);
                    CreateJob(selectedJobs[rand]);
                }
            }
            }
        }

        /// <summary>
        /// Ignored while IsDead is set, which is also the case while the citizen is held.
        /// DynamicInvoke calls the handler through reflection.
        /// </summary>
        public void SetState(CitizenAction state, Vector3 position)
        {
            if (IsDead)
                return;

            State = state;
            _states[state].DynamicInvoke(position);
        }

        /// <summary>
        /// Stores the target and turns the sprite toward it. While simulating, only the stored
        /// target is used, by UpdatePosition.
        /// </summary>
        public void SetDestination(Vector3 position)
        {
            _targetPosition = position;
            CheckDirection(_targetPosition);
            if (!_isSimulation)
            {
                SetNavDestination(_targetPosition);
            }
        }

        public void SetSpeed(float speed)
        {
            _speed = speed;
            if (!_isSimulation)
            {
                NavAgent.speed = _speed;
            }
        }

        /// <summary>
        /// Snaps the target onto the walkable mesh within 50 units. If the agent reports the path
        /// as not set, it is disabled, its own position is snapped onto the mesh, and it is
        /// re-enabled.
        /// </summary>
        private void SetNavDestination(Vector3 position)
        {
            if (NavAgent.enabled)
            {
                var destinationReachable = NavAgent.SetDestination(GetPointOnNavMesh(position, 50f));
                if (!destinationReachable)
                {
                    NavAgent.enabled = false;
                    CachedAgentTransform.localPosition = GetPointOnNavMesh(CachedAgentTransform.localPosition, 50f);
                    NavAgent.enabled = true;
                }
            }
        }

        /// <summary>
        /// Samples the nearest walkable point within maxDist and clamps each coordinate to ±5000.
        /// For example, an x of 7000 becomes 5000.
        /// </summary>
        private Vector3 GetPointOnNavMesh(Vector3 position, float maxDist)
        {
            NavMeshHit hit;

            
            // The area mask is the single bit of the area named Walkable.
            NavMesh.SamplePosition(position, out hit, maxDist, 1 << NavMesh.GetAreaFromName("Walkable"));
            var p = hit.position;
            if (p.x > 5000f)
            {
                p.x = 5000f;
            }
            if (p.x < -5000f)
            {
                p.x = -5000f;
            }
            if (p.y > 5000f)
            {
                p.y = 5000f;
            }
            if (p.y < -5000f)
            {
                p.y = -5000f;
            }
            if (p.z > 5000f)
            {
                p.z = 5000f;
            }
            if (p.z < -5000f)
            {
                p.z = -5000f;
            }

            return p;
        }

        /// <summary>
        /// Marks the citizen dying and dead, ends its job, stops the agent and plays the death
        /// animation. It does not call AfterDeath itself.
        /// </summary>
        protected bool Die(Vector3 pos)
        {
            IsDying = true;

            if (CurrentJob != null)
            {
                CurrentJob.ManualFinish();
            }

            NavAgent.enabled = false;
            IsDead = true;
            SetAnimationState("death");
            return true;
        }

        /// <summary>
        /// Same as Die but plays the explosion animation. It is not registered in _states, so
        /// SetState cannot reach it.
        /// </summary>
        protected bool Explode(Vector3 pos)
        {
            IsDying = true;

            if (CurrentJob != null)
            {
                CurrentJob.ManualFinish();
            }

            NavAgent.enabled = false;
            IsDead = true;
            SetAnimationState("explosion");
            return true;
        }

        /// <summary>
        /// Skips any animation and goes straight to AfterDeath and the respawn. Unlike Die, it
        /// leaves IsDying unset.
        /// </summary>
        private bool Hide(Vector3 pos)
        {
            if (CurrentJob != null)
            {
                CurrentJob.ManualFinish();
            }

            NavAgent.enabled = false;
            IsDead = true;
                AfterDeath();
            return true;
        }

        private bool _repeatSound;
        private bool _isPlaySound;

        private bool _isRaining;

        private string _stateSoundFx;
        /// <summary>
        /// Plays the sound chosen by the last SetAnimationState. For triggers marked PlayOnce, only
        /// the first call plays, until the next SetAnimationState clears _isPlaySound.
        /// </summary>
        public void PlayStateSound()
        {
            if (!string.IsNullOrEmpty(_stateSoundFx))
            {
                if (_repeatSound || !_isPlaySound)
                {
                    _isPlaySound = true;
                    _stateManager.SoundManager.PlayFxSound(_stateSoundFx, Assets.game.Components.ChannelType.Center, Assets.game.Components.LoopType.None, -1, 1f);
                }
            }
        }
        /// <summary>
        /// Looks up the named trigger group and picks one of its animation states at random, then
        /// picks a sound. It resets every trigger of every group, so only the new one is pending.
        /// It returns the trigger it set, or an empty string when the group has no states.
        /// </summary>
        public string SetAnimationState(string state)
        {
            var animationStateTrigger = _stateManager.Views.CitizensView.AnimationStateTriggers[state];
            var triggeredAnimation = GetRandomAnimation(animationStateTrigger.States);
            _stateSoundFx = GetRandomSound(animationStateTrigger.SoundsFx, triggeredAnimation, animationStateTrigger.IsRandomSound);
            _repeatSound = !animationStateTrigger.PlayOnce;
            _isPlaySound = false;

            foreach (var item in _stateManager.Views.CitizensView.AnimationStateTriggers)
            {
                foreach (var trigger in item.Value.States)
                {
                    _animator.ResetTrigger(trigger);
                }
            }

            if (!string.IsNullOrEmpty(triggeredAnimation))
            {
                _animator.SetTrigger(triggeredAnimation);
                return triggeredAnimation;
            }
            return string.Empty;
        }

        private string GetRandomAnimation(List<string> states)
        {
            if (states.Count == 0)
                return string.Empty;

            var rand = Random.Range(0, states.Count);
            return states[rand];
        }

        /// <summary>
        /// When isRandom is set, it walks the dictionary to the entry at a random position. For
        /// example, with three sounds and rand 1, it takes the second key enumerated. Otherwise it
        /// uses targetKey, which SetAnimationState passes as the chosen animation name. A missing
        /// key gives an empty string.
        /// </summary>
        private string GetRandomSound(Dictionary<string, object> sounds, string targetKey = "", bool isRandom = true)
        {
            if (sounds.Count == 0)
                return string.Empty;

            var rand = Random.Range(0, sounds.Count);
            var index = 0;

            var playKey = string.Empty;

            if (isRandom)
            {
                foreach (var sound in sounds)
                {
                    if (index == rand)
                    {
                        playKey = sound.Key;
                    }
                    index++;
                }
            }
            else
            {
                playKey = targetKey;
            }
            if (sounds.ContainsKey(playKey))
                return sounds[playKey] as string;
            return string.Empty;
        }

        #region Drag and click
        /// <summary>
        /// Pauses the job for 2.5 s and plays the click animation. CurrentJob must be set here.
        /// Clearing IsClicked lets the next press-and-release restore the agent.
        /// </summary>
        public void OnClick()
        {
            if (Hidden)
                return;
            if (IsDying)
                return;

            IsClicked = false;

            CurrentJob.Pause(2.5f);
            SetAnimationState("click");
        }

        /// <summary>
        /// On press, setting IsDead stops Step, the agent is disabled, the job is paused, and the
        /// touch position is recorded. On release at the same touch position, it counts as a click:
        /// the agent comes back if IsClicked was clear, and the method returns either way.
        /// </summary>
        private void OnPress(bool _pressed)
        {
            if (Hidden)
                return;
            if (IsDying)
                return;

            if (_pressed)
            {
                IsDead = true;

                NavAgent.enabled = false;
                if (CurrentJob != null)
                {
                    CurrentJob.Pause();
                }
                SetAnimationState("idle");
                _checkPressPosition = UICamera.lastTouchPosition;
            }
            else
            {
                if (_checkPressPosition == UICamera.lastTouchPosition)
                {
                    if (!IsClicked)
                    {
                        NavAgent.enabled = true;
                        IsDead = false;
                        IsClicked = true;
                    }
                    return;
                }

                // Released after movement with no pick or drag active and a net downward movement:
                // the agent is placed under the sprite and the drop finishes at once. Any other
                // release throws the citizen with inertia.
                if (!IsDrag && !Pick && DeltaPickFlight.y < 0)
                {
                    NavAgent.enabled = true;
                    // Sprite y maps back to agent z, the inverse of UpdatePosition.
                    NavAgentGo.transform.localPosition = new Vector3(transform.localPosition.x, 0f, transform.localPosition.y);
                    OnCitizenDropEnd();
                }
                else
                {
                    StartCoroutine(DragInertia());
                }
            }
        }

        private Vector2 _lastDragDelta = Vector2.zero;
        /// <summary>
        /// Initial velocity is the last drag delta divided by frame time. A positive component
        /// above 600 is capped and the other is scaled to keep the direction. For example, a delta
        /// of (20, 5) over 0.02 s gives (1000, 250), which becomes (600, 150). Speed then drops by
        /// three times the initial velocity per second. The loop stops once both components fall
        /// under 10% of their start values, after about 0.3 s, or at once when y reaches 705.
        /// </summary>
        private IEnumerator DragInertia()
        {
            var currentTrigger = SetAnimationState("drop");
            var brakeAccel = 3f;
            var initSpeedLimit = 600f;

            var initSpeedVector = _lastDragDelta / Time.deltaTime;

            if (initSpeedVector.x > initSpeedLimit)
            {
                var mult = initSpeedVector.x / initSpeedLimit;
                initSpeedVector.x = initSpeedLimit;
                initSpeedVector.y = initSpeedVector.y / mult;
            }

            if (initSpeedVector.y > initSpeedLimit)
            {
                var mult = initSpeedVector.y / initSpeedLimit;
                initSpeedVector.y = initSpeedLimit;
                initSpeedVector.x = initSpeedVector.x / mult;
            }

            var speedVector = initSpeedVector;
            var initSpeedVecXAbs = Mathf.Abs(initSpeedVector.x);
            var initSpeedVecYAbs = Mathf.Abs(initSpeedVector.y);

            while (Mathf.Abs(speedVector.x) > 0.1f * initSpeedVecXAbs || Mathf.Abs(speedVector.y) > 0.1f * initSpeedVecYAbs)
            {

                var pos = _cachedTransform.localPosition;

                pos.x += speedVector.x * Time.deltaTime * _uiRoot.pixelSizeAdjustment;
                pos.y += speedVector.y * Time.deltaTime * _uiRoot.pixelSizeAdjustment;

                _cachedTransform.localPosition = pos;
                if (pos.y < 705f)
                {
                    speedVector -= initSpeedVector * Time.deltaTime * brakeAccel;
                }
                else
                {
                    speedVector = Vector2.zero;
                }

                yield return new WaitForEndOfFrame();
            }

            // Keeps the sprite from resting above y 720.
            if (_cachedTransform.localPosition.y > 720f)
            {
                var currentPos = _cachedTransform.localPosition;
                currentPos.y = 720f;
                _cachedTransform.localPosition = currentPos;
            }

            // Landing with y above 690 and x between -512 and 380 counts as water and plays
            // drop_water. Elsewhere, the agent is snapped onto the mesh within 400 units and the
            // sprite is moved to the agent's x and z.
            if (_cachedTransform.localPosition.y > 690f && _cachedTransform.localPosition.x > -512f && _cachedTransform.localPosition.x < 380f)
            {
                _animator.ResetTrigger(currentTrigger);
                SetAnimationState("drop_water");
            }
            else{
                CachedAgentTransform.localPosition = GetPointOnNavMesh(new Vector3(_cachedTransform.localPosition.x, 0f, _cachedTransform.localPosition.y), 400f);
                _cachedTransform.localPosition = new Vector3(CachedAgentTransform.localPosition.x, CachedAgentTransform.localPosition.z, 0);
            }

            IsDrag = false;
            Pick = false;
            DeltaPickFlight = Vector2.zero;
            // Forced, so the sorting order updates right away despite the timer.
            UpdateSortingOrder(_cachedTransform.localPosition, true);
        }

        /// <summary>
        /// The first drag sets Pick, raises all sprites by 2000 in sorting order and plays pick.
        /// Each delta moves the sprite, scaled by the UI root's pixel adjustment, with y capped at
        /// 705.
        /// </summary>
        private void OnDrag(Vector2 delta)
        {
            if (Hidden)
                return;
            if (IsDying)
                return;

            _lastDragDelta = delta;

            DeltaPickFlight += delta;

            if (!Pick && !IsDrag)
            {
                Pick = true;
                SetSortingOrder(2000);
                SetAnimationState("pick");
            }

            var pos = _cachedTransform.localPosition;

            pos.x += delta.x * _uiRoot.pixelSizeAdjustment;
            pos.y += delta.y * _uiRoot.pixelSizeAdjustment;
            if (pos.y >= 705f)
            {
                pos.y = 705f;
            }
            
            _cachedTransform.localPosition = pos;
        }

        /// <summary>
        /// Moves from the pick phase into the drag phase.
        /// </summary>
        private void OnPickEnded()
        {
            Pick = false;
            IsDrag = true;
        }
        /// <summary>
        /// Clears IsDead first so the SetState(Die) below is not ignored. Bounds work out to x from
        /// -1124 to 924 and y from -678 to 858. Outside them the citizen dies; inside, the agent
        /// resumes and the current job is ended.
        /// </summary>
        public void OnCitizenDropEnd()
        {
            if (_isFalling)
            {
                _isFalling = false;
                return;
            }

            IsDead = false;
            var width = 1024;
            var height = 768;
            var colliderOffset = 100f;
            var touchColliderHeightOffset = -90f;
            if (transform.localPosition.x < -width - colliderOffset || transform.localPosition.x > width - colliderOffset || transform.localPosition.y > height - touchColliderHeightOffset || transform.localPosition.y < -height - touchColliderHeightOffset)
            {
                _playOnDeath = true;
            }
            if (_playOnDeath)
            {
                _playOnDeath = false;
                SetState(CitizenAction.Die, Vector3.zero);
                return;
            }
            NavAgent.enabled = true;
            CurrentJob.ManualFinish();
            return;
        }

        /// <summary>
        /// SetState ignores the Die request while IsDead is still set from the press. AfterDeath
        /// still schedules the respawn, and the player's sink action runs either way.
        /// </summary>
        public void OnCitizenDropWaterEnd()
        {
            
            SetState(CitizenAction.Die, transform.localPosition);
            AfterDeath();
            var sinkAction = _stateManager.Player.Actions["sink"];
            sinkAction.Make();
        }
        #endregion

        /// <summary>
        /// Distance in the x–z plane only. For example, offsets of 3 in x and 4 in z give 5.
        /// </summary>
        public float GetDistanceToTarget()
        {
            var diffPos = new Vector3(CurrentPosition.x - _targetPosition.x, 0f, CurrentPosition.z - _targetPosition.z);

            return diffPos.magnitude;
        }

        /// <summary>
        /// Skipped while dying or dead, which includes while held. Otherwise it runs the current
        /// job or picks a new one once the job reports finished, then syncs and sorts the sprite.
        /// </summary>
        public void Step(float deltaTime)
        {
            if (IsDying)
                return;

            if (IsDead)
                return;

            if (CurrentJob != null && !CurrentJob.IsFinished)
            {
                CurrentJob.Do(deltaTime);
            }
            else
            {
                GetAJob();
            }

            UpdatePosition();
            UpdateSortingOrder(_updatePosVector);
        }

        /// <summary>
        /// Disables the agent and steps in fixed 0.1 increments until the given time is used up, so
        /// a time of 1 runs about ten steps. Afterward it re-enables the agent, snaps it onto the
        /// mesh at the simulated position, and restores its destination and speed.
        /// </summary>
        public void SimulateLife(float time)
        {
            _isSimulation = true;
            NavAgent.enabled = false;
            CachedAgentTransform = NavAgentGo.transform;
            CurrentPosition = CachedAgentTransform.position;
            _simulationTimeStep = 0.1f;
            while (time > 0f)
            {
                Step(_simulationTimeStep);
                time -= _simulationTimeStep;
            }

            NavAgent.enabled = true;
            CachedAgentTransform.localPosition = GetPointOnNavMesh(CurrentPosition, 50f);
            SetNavDestination(_targetPosition);
            NavAgent.speed = _speed;
            _isSimulation = false;
        }

        public Vector3 CurrentPosition { get; private set; }
        public Vector3 Velocity { get; private set; }

        public bool IsDead { get; private set; }

        /// <summary>
        /// In normal mode, it reads the agent's velocity and local position. Facing flips only when
        /// the horizontal speed exceeds 3, so slow drift does not make the sprite jitter. In
        /// simulation mode, it moves straight toward the target by speed times step, ignoring y.
        /// For example, speed 2 and step 0.1 move 0.2 units.
        /// </summary>
        private void UpdatePosition()
        {
            if (IsDead || Hidden)
                return;

            if (!_isSimulation)
            {
                Velocity = NavAgent.velocity;
                CurrentPosition = CachedAgentTransform.localPosition;

                var directionOffset = 3f;
                if(Velocity.x > directionOffset || Velocity.x < -directionOffset)
                {
                    var dir = Vector3.zero;
                    if(Velocity.x > 0)
                    {
                        // A yaw of 180 faces right, matching Rotate.
                        dir.y = 180f;
                    }
                    _cachedTransform.localRotation = Quaternion.Euler(dir);
                }
                
                _updatePosVector.x = CurrentPosition.x;
                _updatePosVector.y = CurrentPosition.z;
                _updatePosVector.z = 0f;
                

            }
            else
            {
                var position = CurrentPosition;
                var normVelocity = (_targetPosition - position).normalized;
                normVelocity.y = 0f;
                var deltaPos = normVelocity * _speed * _simulationTimeStep;

                Velocity = normVelocity * _speed;

                position += deltaPos;

                CurrentPosition = position;
                
                _updatePosVector.x = CurrentPosition.x;
                _updatePosVector.y = CurrentPosition.z;
                _updatePosVector.z = 0f;
            }
        }

        /// <summary>
        /// Faces right when the destination lies at a greater x.
        /// </summary>
        private void CheckDirection(Vector3 destination)
        {
            Rotate(destination.x > CurrentPosition.x);
        }

        public void Rotate(bool right)
        {
            var rot = Vector3.zero;
            if (right)
                rot.y = 180f;

            _cachedTransform.localRotation = Quaternion.Euler(rot);
        }

        private int _prevSortingOrder;
        /// <summary>
        /// Always moves the sprite to the position. The order is about (firstCell.z + 70 − y)/0.7 −
        /// 75, truncated to an int, so lower sprites draw in front and each 0.7 units lower adds
        /// one. With a reference of 70 and y of 0, that gives about 25. An unchanged order returns
        /// before the timer is reset, so the next call checks again.
        /// </summary>
        private void UpdateSortingOrder(Vector3 position, bool forced = false)
        {
            _cachedTransform.localPosition = position;

            if (SortOrderUpdateTimer <= 0f || forced)
            {
                var a = _firstCellPos.z + 70f;
                var newSortingOrder = (int)((a - position.y) * (1 / _sortingStep) + _sortingForBuildingsOffset);

                if (_prevSortingOrder == newSortingOrder)
                {
                    return;
                }

                _prevSortingOrder = newSortingOrder;

                foreach (var sprite in _sprites)
                {
                    sprite.sortingOrder = _initialSortOrders[sprite] + newSortingOrder;
                }

                SortOrderUpdateTimer = 0.5f;
            }
            SortOrderUpdateTimer -= Time.deltaTime;
        }

        /// <summary>
        /// Sets an absolute offset on top of each sprite's initial order. It bypasses the timer and
        /// leaves _prevSortingOrder unchanged.
        /// </summary>
        private void SetSortingOrder(int order)
        {
            foreach (var sprite in _sprites)
            {
                sprite.sortingOrder = _initialSortOrders[sprite] + order;
            }
        }

        /// <summary>
        /// Opens the townhall door when there is a townhall, then schedules the respawn.
        /// </summary>
        public virtual void AfterDeath()
        {
            if(CityManager.TownhallBuildingView != null)
            {
                StartCoroutine(CityManager.OpenDoor());
            }
            StartCoroutine(RespawnMe());
        }

        /// <summary>
        /// After 0.2 to 1 s, it moves the agent to a spawn position, ends the job and clears the
        /// dead and dying flags. CurrentJob must be set here.
        /// </summary>
        private IEnumerator RespawnMe()
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.2f, 1f));
            var spawnPos = CityManager.SetCitizenSpawnPosition(false);
            NavAgentGo.transform.position = spawnPos;
            CurrentJob.ManualFinish();
            IsDead = false;
            IsDying = false;
            NavAgent.enabled = true;
        }
    }
}
