/*
 * Wanders a sprite crab between water job places by steering a NavMesh agent on the XZ plane and
 * copying the agent's position onto this sprite's XY plane every frame. Init must run first, and
 * Update does nothing until it has or once the agent object is gone. Update alternates random idle
 * waits with trips to a random waypoint. MouseOver interrupts with a fast sideways dash that
 * ignores further hovers until the crab gets near its destination. Sorting order is recomputed
 * every frame from the sprite's height.
 */
using System.Collections.Generic;
using Assets.game.Components;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.NavCitizens.CityManager.Crab
{
    public class CrabController : MonoBehaviour
    {
        public NavMeshAgent NavAgent;
        public GameObject NavAgentGO;
        
        public SpriteRenderer[] Sprites;

        private CityManager _cityManager;
        private Animator _animator;
        private List<Vector3> _wayPoints;
        
        private Vector3 _updatePosVector;
        private float _sortingForBuildingsOffset;
        private float _sortingStep;
        
        private Vector3 _firstCellPos;
        
        /// <summary>
        /// Starting equal to the maximum skips the first idle roll: the first Update pushes the
        /// wait past 1.0, so the crab picks a destination at once.
        /// </summary>
        private float _currentWaitTime = 1.0f;
        private float _maxWaitTime = 1.0f;
        
        private bool _isMoving;
        private bool _isScared;
        private bool _initialized;
        
        private Dictionary<SpriteRenderer, int> _initialSortOrders;
        private StateManager _stateManager;

        public void Init(GameObject navGo, StateManager stateManager, CityManager cityManager)
        {
            _cityManager = cityManager;
            
            _animator = GetComponentInChildren<Animator>();
            _wayPoints = new List<Vector3>();
            _stateManager = stateManager;
            
            // Job place local x and y become agent x and z, with z shifted by −30, so a place at
            // (50, 200) becomes (50, 0, 170).
            foreach (Transform pos in new List<Transform>(_cityManager.JobPlaces["water"].Keys))
            {
                _wayPoints.Add(new Vector3(pos.localPosition.x, 0.0f, pos.localPosition.y - 30));
            }
            
            _initialSortOrders = new Dictionary<SpriteRenderer, int>();
            
            Sprites = GetComponentsInChildren<SpriteRenderer>();

            // Base orders are kept so that UpdateSortingOrder adds the depth offset to them rather
            // than to last frame's result.
            foreach (SpriteRenderer sprite in Sprites)
            {
                _initialSortOrders.Add(sprite, sprite.sortingOrder);
            }
            
            NavAgentGO = navGo;
            
            NavAgent = NavAgentGO.GetComponent<NavMeshAgent>();
            
            _firstCellPos = cityManager.CellToVector3(0);

            _sortingStep = 0.7f;
            _sortingForBuildingsOffset = -100;
            
            _initialized = true;
        }

        void Update()
        {
            if (!_initialized || NavAgentGO == null)
                return;

            UpdatePosition();
            
            UpdateSortingOrder();

            if (!_isMoving)
            {
                // A zero wait marks the first idle frame after arrival, which is where a new 1–5
                // second wait is rolled.
                if (_currentWaitTime == 0.0f)
                {
                    _maxWaitTime = Random.Range(1.0f, 5.0f);
                    
                    SetAnimationState("Idle");
                }
                
                _currentWaitTime += Time.deltaTime;

                if (_currentWaitTime > _maxWaitTime)
                {
                    _currentWaitTime = 0.0f;
                    
                    _isMoving = true;

                    NavAgent.SetDestination(_wayPoints[Random.Range(0, _wayPoints.Count)]);
                    
                    // Speed also picks the gait: above 20 plays Walk, 20 or below plays Run, so 25
                    // walks at speed 25.
                    float rand = Random.Range(10.0f, 30.0f);
                    SetAnimationState(rand > 20 ? "Walk" : "Run");

                    NavAgent.speed = rand;
                }
            }
            else if ((NavAgent.destination - NavAgentGO.transform.localPosition).magnitude < 30)
            {
                _isScared = false;
                _isMoving = false;
            }
        }

        public void MouseOver()
        {
            if (_isScared)
                return;
            
            _isMoving = true;
            _isScared = true;

            Vector3 dest = NavAgentGO.transform.position;
            
            dest.x += Random.Range(0.0f, 100.0f) > 50
                ? 100
                : -100;
            
            NavAgent.SetDestination(dest);

            float rand = Random.Range(140.0f, 180.0f);

            _stateManager.SoundManager.PlayFxSound("crabs_action",
                ChannelType.Center, LoopType.None, -1f, 1f);
            
            SetAnimationState("Run");
            
            NavAgent.speed = rand;
        }

        /// <summary>
        /// Clearing every trigger first stops a stale one from an earlier call firing after the new
        /// state.
        /// </summary>
        private void SetAnimationState(string state)
        {
            _animator.ResetTrigger("Idle");
            _animator.ResetTrigger("Walk");
            _animator.ResetTrigger("Run");
            
            _animator.SetTrigger(state);
        }

        private void UpdatePosition()
        {
            Vector3 localPos = NavAgentGO.transform.localPosition;

            // The agent's depth axis z becomes the sprite's y.
            _updatePosVector.x = localPos.x;
            _updatePosVector.y = localPos.z;
            _updatePosVector.z = 0.0f;
            
            transform.localPosition = _updatePosVector;
        }
        
        private void UpdateSortingOrder()
        {
            float x = _firstCellPos.z + 70;
            
            // With the first cell at z = 0, x = 70, so y = 0 gives about 100 − 100 = 0 and y = −70
            // about 100: each 0.7 units lower adds roughly one order. The int cast truncates
            // toward zero.
            var offset = (int)((x - _updatePosVector.y) * (1 / _sortingStep) + _sortingForBuildingsOffset);

            foreach (SpriteRenderer sprite in Sprites)
            {
                sprite.sortingOrder = _initialSortOrders[sprite] + offset;
            }
        }
    }

}
