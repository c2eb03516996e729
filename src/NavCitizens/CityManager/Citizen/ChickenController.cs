/*
 * Drives one wandering chicken. An agent on a separate GameObject finds paths on the navmesh, and
 * each Update copies the agent's x and z to the sprite's x and y, turns the sprite to face its
 * motion, and re-sorts the sprite renderers by screen height. When idle, the chicken waits 1 to 5
 * seconds, then goes to one of ten waypoints sampled once at Init, at a random speed. Hovering
 * makes it flee sideways. A click runs the "collect_food" action and shows a reward popup, then
 * kills the chicken if it is visible. AfterDeath removes it from the city manager and destroys
 * both objects. Nothing runs until Init.
 */
using System.Collections.Generic;
using Assets.game;
using Assets.game.Components;
using Assets.game.stateManager;
using Assets.framework.models.actions;
using assets.framework.models.rewards;
using UnityEngine;
using assets.framework.core.factories;
using assets.framework.models.resources.limitedResources;
using Assets.game.views.Field.AnimationViews;
using Assets.game.views.rewards;

namespace Assets.NavCitizens.CityManager.Citizen
{
    public class ChickenController : MonoBehaviour
    {
        private CityManager _cityManager;
        private StateManager _stateManager;

        public NavMeshAgent NavAgent;
        public GameObject NavAgentGO;
        public Transform CachedAgentTransform;

        private Animator _animator;

        private List<Vector3> _wayPoints;

        /// <summary>
        /// Starts at 1 instead of 0, so the first idle frame passes the 1-second limit at once and
        /// the chicken sets off immediately.
        /// </summary>
        private float _currentWaitTime = 1;
        private float _maxWaitTime = 1;

        private Vector3 _updatePosVector;

        private float _sortingForBuildingsOffset;
        private float _sortingStep;
        private Vector3 _firstCellPos;

        private bool _isMoving;
        private bool _isScared = false;
        private bool _initialized;
        private bool _isClicked;
        public bool IsDead { get; private set; }

        public SpriteRenderer[] Sprites;

        public bool Hidden = false;

        private Dictionary<SpriteRenderer, int> _initialSortOrders;
        private Transform _cachedTransform;

        public Transform CollectedResourcePlacer;

        public void Init(GameObject navGo, StateManager stateManager, CityManager cityManager)
        {
            _cityManager = cityManager;
            _stateManager = stateManager;

            _animator = GetComponentInChildren<Animator>();

            _wayPoints = new List<Vector3>();
            // Waypoints are picked only here; later moves choose among these ten.
            for (int i = 0; i < 10; i++)
            {
                _wayPoints.Add(_cityManager.GetFreePosition());
            }

            _initialSortOrders = new Dictionary<SpriteRenderer, int>();

            Sprites = GetComponentsInChildren<SpriteRenderer>();
            foreach (SpriteRenderer spr in Sprites)
            {
                _initialSortOrders.Add(spr, spr.sortingOrder);
            }

            NavAgentGO = navGo;
            NavAgent = NavAgentGO.GetComponent<NavMeshAgent>();
            CachedAgentTransform = NavAgentGO.transform;

            _firstCellPos = cityManager.CellToVector3(0);
            _sortingStep = 0.7f;
            _sortingForBuildingsOffset = -100;

            _cachedTransform = transform;
            Hidden = false;

            _initialized = true;
        }

        void Update()
        {
            if (!_initialized) return;

            if (NavAgentGO == null || Hidden || IsDead)
                return;

            UpdatePosition();
            UpdateSortingOrder();

            if (!_isMoving)
            {
                // A zero wait marks a freshly finished move, so a new random wait is drawn and
                // Idle plays only then.
                if (_currentWaitTime == 0)
                {
                    _maxWaitTime = UnityEngine.Random.Range(1.0f, 5.0f);
                    SetAnimationState("Idle");
                }

                _currentWaitTime += Time.deltaTime;
                if (_currentWaitTime > _maxWaitTime)
                {
                    _currentWaitTime = 0f;
                    _isMoving = true;
                    SetNavDestination(_wayPoints[UnityEngine.Random.Range(0, _wayPoints.Count)]);
                    float speed = UnityEngine.Random.Range(10.0f, 30.0f);
                    // Speeds above 20 run and the rest walk, so a speed of 25 plays Run.
                    SetAnimationState(speed > 20.0f ? "Run" : "Walk");
                    NavAgent.speed = speed;
                }
            }
            else if ((NavAgent.destination - NavAgentGO.transform.localPosition).magnitude < 30)
            {
                _isScared = false;
                _isMoving = false;
            }
        }

        private void SetNavDestination(Vector3 position)
        {
            // If the path request fails, the agent is switched off, its transform is moved to the
            // nearest walkable point within 50 units, and the agent is switched back on.
            if (NavAgent.enabled && !NavAgent.SetDestination(GetPointOnNavMesh(position, 50)))
            {
                NavAgent.enabled = false;
                CachedAgentTransform.localPosition = GetPointOnNavMesh(CachedAgentTransform.localPosition, 50);
                NavAgent.enabled = true;
            }

        }

        private Vector3 GetPointOnNavMesh(Vector3 position, float maxDist)
        {
            NavMeshHit hit;
            // Samples only the "Walkable" area, within maxDist of the position.
            NavMesh.SamplePosition(position, out hit, maxDist, 1 << NavMesh.GetAreaFromName("Walkable"));
            return hit.position;
        }

        public void MouseOver()
        {
            // Ignored while fleeing, so repeated hovering does not keep changing the destination.
            if (_isScared) return;
            _isMoving = true;
            _isScared = true;
            Vector3 position;
            position = NavAgentGO.transform.position;
            // Flees 100 units left or right with equal odds, at 140 to 180, far above the
            // wandering speeds.
            position.x += UnityEngine.Random.Range(0.0f, 100.0f) > 50.0f ? -100.0f : 100.0f;
            SetNavDestination(position);
            float speed = UnityEngine.Random.Range(140.0f, 180.0f);
            SetAnimationState("Run");
            NavAgent.speed = speed;
        }

        public void OnClick()
        {
            // Reacts only to the first click.
            if (_isClicked) return;

            Action action = _stateManager.Player.Actions["collect_food"];
            int amount = 0;
            string sprite = string.Empty;

            if (action.Reward is RequirementReward)
            {
                RequirementReward rr = action.Reward as RequirementReward;
                if (rr.Requirement.Check())
                {
                    CompositeReward cr = rr.InnerReward as CompositeReward;
                    // If the composite holds several limited-resource rewards, the popup shows the
                    // last one's amount and icon.
                    foreach (var innerReward in cr.Rewards)
                    {
                        if (innerReward is LimitedResourceReward)
                        {
                            amount = (innerReward as LimitedResourceReward).Amount.Number(_stateManager.Player.Randoms);
                            LimitedResourceRewardView lv =
                                (LimitedResourceRewardView)FactoryManager.Instance.Build<StateManager, assets.framework.models.rewards.Reward>(typeof(LimitedResourceRewardView), innerReward.Type, _stateManager, innerReward);
                            sprite = lv.CollectedIcon;
                        }
                    }

                    // The popup appears only when the requirement passes, but action.Make below
                    // runs in either case.
                    GameObject flow = _stateManager.Display.AddChild(CollectedResourcePlacer.gameObject, "get_damage_fx", true);

                    CollectedResourcePlacer.transform.localRotation = Quaternion.Euler(transform.localRotation.eulerAngles);
                    AnimationView anim = flow.GetComponent<AnimationView>();
                    Dictionary<string, object> data = new Dictionary<string, object>
                    {
                        {"text", amount.ToString()},
                        {"size", 56},
                        {"spriteName", sprite}
                    };

                    anim.Init(_stateManager, data);
                    anim.OnFinished += (AnimationView sender) => sender.DoDestroy();
                    anim.Play();
                }
            }

            action.Make();

            // Убийство курицы
            if (!Hidden)
            {
                Die();
            }
            else
            {
                // Range(0, 3) with ints yields 0, 1 or 2, picking one of three click sounds.
                _stateManager.SoundManager.PlayFxSound("chicken_click_" + UnityEngine.Random.Range(0, 3), ChannelType.Center, LoopType.None, -1, 1);
            }
            _isClicked = true;
        }

        public bool Die()
        {
            SetAnimationState("OnDeath");
            // The death sound plays only the first time; the method always returns true.
            if (!IsDead) _stateManager.SoundManager.PlayFxSound("chicken_death", ChannelType.Center, LoopType.None, -1, 1);
            NavAgent.enabled = false;
            IsDead = true;

            return true;
        }

        public void AfterDeath()
        {
            _cityManager.AllChikens.Remove(this);
            Destroy(NavAgentGO);
            Destroy(gameObject);
        }

        public void SetAnimationState(string state)
        {
            // All triggers are cleared before one is set, so a trigger that never fired cannot
            // take over the animator later.
            _animator.ResetTrigger("OnDeath");
            _animator.ResetTrigger("Hide");
            _animator.ResetTrigger("Idle");
            _animator.ResetTrigger("Walk");
            _animator.ResetTrigger("Run");

            _animator.SetTrigger(state);
        }

        private void UpdatePosition()
        {
            Vector3 pos = NavAgentGO.transform.localPosition;
            _updatePosVector.x = pos.x;
            _updatePosVector.y = pos.z;
            _updatePosVector.z = 0;
            transform.localPosition = _updatePosVector;


            const float epsilon = 3f;
            Vector3 velocity = NavAgent.velocity;
            // Facing flips only when the horizontal speed is above 3, which keeps small sideways
            // drift from making the sprite flicker; moving right rotates it 180 degrees on y.
            if (velocity.x > epsilon || velocity.x < -epsilon)
            {
                Vector3 euler = Vector3.zero;
                if (velocity.x > 0) euler.y = 180;
                transform.localRotation = Quaternion.Euler(euler);
            }
        }

        private void UpdateSortingOrder()
        {
            float cityYaxis = _firstCellPos.z + 70f;
            // Order is (firstCell.z + 70 - y) / 0.7 - 100, so lower sprites draw in front. At y
            // equal to firstCell.z + 70 the order is -100. Each renderer keeps its starting offset
            // on top of this value.
            int sortingWithBuild = (int)((cityYaxis - _updatePosVector.y) * (1 / _sortingStep) + _sortingForBuildingsOffset);
            foreach (SpriteRenderer sprite in Sprites)
            {
                sprite.sortingOrder = _initialSortOrders[sprite] + sortingWithBuild;
            }

            _cachedTransform.localPosition = _updatePosVector;
        }
    }
}
