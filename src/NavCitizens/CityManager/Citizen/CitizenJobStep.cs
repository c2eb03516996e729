/*
 * Runs one leg of a citizen job: the citizen walks to a destination, then waits there before the
 * step reports finished. Init must run before Step, and the first Step after it applies the start
 * animation, speed and destination to the CitizenController. Later Step calls handle a timed
 * pause, detect arrival within TargetReachedDistance, count stuck time while moving too slowly and
 * count the wait at the destination. CitizenJob reads IsFinished to move on to the next step.
 */
using Assets.game.modelsView.citizens;
using UnityEngine;

namespace Assets.NavCitizens.CityManager.Citizen
{
    public class CitizenJobStep
    {
        private readonly CitizenController _citizenController;
        private Vector3 _directionOnDestination;
        private bool _isDestinationReached;
        private bool _isInitialized;
        private bool _isStarted;

        private CitizenJobStepView _citizenJobStepView;
        private float _currentWaitTime;
        private float _pauseTime;
        private string _skin;
        /// <summary>
        /// Seconds in a row spent short of the destination with both horizontal velocity components
        /// below 5; more than 1 second ends the step.
        /// </summary>
        private float _stuckTime;

        public CitizenJobStep(CitizenController citizenController)
        {
            _citizenController = citizenController;

            _currentWaitTime = 0;
            _pauseTime = 0;
            _stuckTime = 0;
            _isInitialized = false;
            _isStarted = false;
            _isDestinationReached = false;

            IsFinished = false;
            IsPaused = false;
        }

        public Vector3 Destination { get; private set; }
        public float WaitOnDestPointTime { get; private set; }
        public bool IsFinished { get; private set; }
        public bool IsPaused { get; private set; }

        /// <summary>
        /// Copies the step's settings from the view tables; the destination and facing hint come
        /// from the owning CitizenJob.
        /// </summary>
        public void Init(CitizensView citizensView, CitizenJobTypeStepView stepView, Vector3 destination,
            Vector3 directionOnDestination)
        {
            _citizenJobStepView = citizensView.CitizenJobSteps[stepView.Step];
            _skin = stepView.Skin;

            Destination = destination;
            WaitOnDestPointTime = _citizenJobStepView.TargetReachedWaitTime;
            _directionOnDestination = directionOnDestination;
            _isInitialized = true;
        }

        private void Start()
        {
            _citizenController.SetAnimationState(_citizenJobStepView.InitAnimationState);
            _citizenController.SetSpeed(_citizenJobStepView.MoveSpeed);
            _citizenController.SetDestination(Destination);

            _isStarted = true;
        }

        public void Step(float deltaTime)
        {
            if (IsFinished) return;

            if (!_isInitialized) return;

            if (!_isStarted)
                Start();

            if (_stuckTime > 1)
                Finished();

            // A timed pause stops movement, restarts the destination wait from zero, then counts
            // down; e.g. Pause(2) with 0.5 s frames holds the citizen for four frames.
            if (_pauseTime > 0)
            {
                if (!IsPaused)
                {
                    IsPaused = true;
                    _citizenController.SetSpeed(0);
                    _currentWaitTime = 0;
                }

                _pauseTime -= deltaTime;
                return;
            }

            // Leaving a pause restores the arrival animation if the citizen is already within
            // reach, and otherwise the walk animation and speed.
            if (IsPaused)
            {
                if (_citizenController.GetDistanceToTarget() < _citizenJobStepView.TargetReachedDistance)
                {
                    _citizenController.SetAnimationState(_citizenJobStepView.OnDestAnimationState);
                }
                else
                {
                    _citizenController.SetAnimationState(_citizenJobStepView.InitAnimationState);
                    _citizenController.SetSpeed(_citizenJobStepView.MoveSpeed);
                }

                IsPaused = false;
            }

            if (_citizenController.GetDistanceToTarget() < _citizenJobStepView.TargetReachedDistance)
            {
                // Arrival handling runs only once; later frames inside the radius only count the
                // wait.
                if (!_isDestinationReached)
                {
                    _isDestinationReached = true;
                    OnDestinationReached();
                }
            }
            else if (!_isDestinationReached)
            {
                if (Mathf.Abs(_citizenController.Velocity.x) < 5 && Mathf.Abs(_citizenController.Velocity.z) < 5)
                    _stuckTime += deltaTime;
                else
                    _stuckTime = 0;
            }

            // The wait counts from arrival; with WaitOnDestPointTime 3 at 60 frames per second,
            // the step finishes after about 180 frames.
            if (_isDestinationReached)
            {
                _currentWaitTime += deltaTime;
                if (_currentWaitTime >= WaitOnDestPointTime)
                    Finished();
            }
        }

        public void Pause(float time)
        {
            _pauseTime = time;
        }

        public void Pause()
        {
            if (!IsPaused)
                IsPaused = true;
        }

        public void Resume()
        {
            if (IsPaused)
                IsPaused = false;
        }

        public void ManualFinish()
        {
            Finished();
        }

        private void Finished()
        {
            IsFinished = true;
        }

        /// <summary>
        /// Stops the citizen with the arrival animation, then turns it by the sign of the hint's x:
        /// positive calls Rotate(true), negative Rotate(false), and zero leaves it as it is.
        /// </summary>
        private void OnDestinationReached()
        {
            _citizenController.SetAnimationState(_citizenJobStepView.OnDestAnimationState);
            _citizenController.SetSpeed(0);
            if (_directionOnDestination != Vector3.zero)
            {
                if (_directionOnDestination.x > 0)
                    _citizenController.Rotate(true);

                if (_directionOnDestination.x < 0)
                    _citizenController.Rotate(false);
            }
        }
    }
}
