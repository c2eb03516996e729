/*
 * Builds and runs a citizen's job as an ordered list of CitizenJobStep objects. Init reads the job
 * type's steps from the CitizensView, resolves a target for each (a given destination, a job place
 * slot or a building cell) and initializes each step with it. Do is called per frame and drives
 * only the first unfinished step; Pause and Resume go to that step in the same way. Slots claimed
 * in the city manager's shared JobPlaces table are marked occupied while this job holds them and
 * released when it ends.
 */
using System.Collections.Generic;
using Assets.game.modelsView.citizens;
using UnityEngine;

namespace Assets.NavCitizens.CityManager.Citizen
{
    public class CitizenJob
    {
        private readonly CitizenController _citizenController;
        /// <summary>
        /// Place name mapped to the slot Transform this job claimed for it, so a later step aiming
        /// at the same place reuses that slot; every entry is freed in JobPlaces when the job ends.
        /// </summary>
        private readonly Dictionary<string, Transform> _jobPlacesTransforms;
        private readonly List<CitizenJobStep> _steps;
        private CitizensView _citizensView;
        /// <summary>
        /// Facing hint for the step being built; Init resets it per step, and only the build_target
        /// branch of GetTargetBuilding sets it.
        /// </summary>
        private Vector3 _directionOnDestination;
        private string _onFinished;

        public CitizenJob(CitizenController citizenController)
        {
            _citizenController = citizenController;
            _jobPlacesTransforms = new Dictionary<string, Transform>();
            _steps = new List<CitizenJobStep>();
            IsFinished = false;
        }

        public bool IsFinished { get; private set; }
        public string JobType { get; private set; }

        /// <summary>
        /// A non-zero destination is used for every step; Vector3.zero lets each step pick its own
        /// target from its destination's places first, then its buildings. If both lists are empty,
        /// the step keeps Vector3.zero as its target. Lookups can set IsFinished or call
        /// ManualFinish while steps are still being built.
        /// </summary>
        public void Init(CitizensView citizensView, string jobType, Vector3 destination, string onFinished = "")
        {
            _onFinished = onFinished;
            JobType = jobType;
            _citizensView = citizensView;
            int stepsNum = citizensView.CitizenJobTypes[jobType].Steps.Count;
            var steps = new List<Vector3>();
            for (int i = 0; i < stepsNum; i++)
            {
                // Cleared before each lookup so one step's facing hint does not carry into the
                // next.
                _directionOnDestination = Vector3.zero;
                steps.Add(Vector3.zero);
                CitizenJobTypeStepView citizenJobTypeStepView = citizensView.CitizenJobTypes[jobType].Steps[i];
                var citizenJobStep = new CitizenJobStep(_citizenController);
                string[] buildings = citizensView.CitizensDestinations[citizenJobTypeStepView.Destination].Buildings;
                string[] places = citizensView.CitizensDestinations[citizenJobTypeStepView.Destination].Places;
                if (destination == Vector3.zero)
                {
                    if (places.Length > 0)
                        steps[i] = GetTargetPlace(places);
                    else if (buildings.Length > 0) steps[i] = GetTargetBuilding(buildings);
                }
                else
                {
                    steps[i] = destination;
                }


                citizenJobStep.Init(citizensView, citizenJobTypeStepView, steps[i], _directionOnDestination);
                _steps.Add(citizenJobStep);
            }
        }

        /// <summary>
        /// Collects the building names of each unfinished step in step order; a name listed by
        /// several steps appears once per step.
        /// </summary>
        public List<string> GetTargetBuildings()
        {
            var result = new List<string>();
            for (int i = 0; i < _citizensView.CitizenJobTypes[JobType].Steps.Count; i++)
            {
                if (!_steps[i].IsFinished)
                {
                    CitizenJobTypeStepView citizenJobTypeStepView = _citizensView.CitizenJobTypes[JobType].Steps[i];
                    string[] buildings =
                        _citizensView.CitizensDestinations[citizenJobTypeStepView.Destination].Buildings;
                    if (buildings.Length > 0)
                        foreach (string building in buildings)
                            result.Add(building);
                }
            }

            return result;
        }

        /// <summary>
        /// The special build_target entry sends the citizen to a point from DestPoints near the
        /// build target; otherwise it targets a cell of a building chosen from the list. If there
        /// is no build target, or the building has no cells, the job is flagged finished and zero
        /// is returned.
        /// </summary>
        private Vector3 GetTargetBuilding(string[] buildings)
        {
            if (buildings.Length == 0) return Vector3.zero;
            var tmpBuildings = new List<string>(buildings);

            if (tmpBuildings.Contains("build_target"))
            {
                if (_citizenController.CityManager.BuildTarget != null)
                {
                    var result = _citizenController.CityManager.DestPoints[
                        Random.Range(0, _citizenController.CityManager.DestPoints.Count - 1)];
                    // Faces +x when the point lies left of DestPointsCenter and -x otherwise; e.g.
                    // center x 500 and point x 420 give 80 > 0, so (1,0,0).
                    _directionOnDestination = _citizenController.CityManager.DestPointsCenter.x - result.x > 0
                        ? new Vector3(1, 0, 0)
                        : new Vector3(-1, 0, 0);
                    return result;
                }

                IsFinished = true;
                return Vector3.zero;
            }

            string targetBuilding = tmpBuildings[Random.Range(0, tmpBuildings.Count - 1)];
            List<int> cells = _citizenController.CityManager.GetBuildingCells(targetBuilding);
            if (cells.Count > 0)
            {
                // The integer Random.Range excludes its upper bound, so any of the building's
                // cells can be picked here.
                int targetCell = cells[Random.Range(0, cells.Count)];
                Vector3 targetPosition = _citizenController.CityManager.CellToVector3(targetCell);
                // Moves the target 75 units down along z from the cell position.
                targetPosition.z -= 75;
                return targetPosition;
            }

            IsFinished = true;
            return Vector3.zero;
        }

        /// <summary>
        /// A name found in JobPlaces resolves to a free slot, which this job claims; other names
        /// fall back to the city manager's free position. If every slot of the place is taken,
        /// ManualFinish ends the whole job.
        /// </summary>
        private Vector3 GetTargetPlace(string[] places)
        {
            if (places.Length == 0) return Vector3.zero;
            int targetPlaceIndex = Random.Range(0, places.Length - 1);
            string targetPlace = places[targetPlaceIndex];
            if (_citizenController.CityManager.JobPlaces.ContainsKey(targetPlace))
            {
                Transform claimed;
                // Reuses the slot an earlier step already claimed for this name instead of taking
                // another.
                if (_jobPlacesTransforms.TryGetValue(targetPlace, out claimed))
                    return new Vector3(claimed.localPosition.x, 0, claimed.localPosition.y);
                var possiblePlaces = new List<Transform>();
                foreach (KeyValuePair<Transform, bool> entry in _citizenController.CityManager.JobPlaces[targetPlace])
                    if (!entry.Value)
                        possiblePlaces.Add(entry.Key);

                if (possiblePlaces.Count > 0)
                {
                    Transform place = possiblePlaces[Random.Range(0, possiblePlaces.Count)];
                    _jobPlacesTransforms[places[targetPlaceIndex]] = place;
                    Vector3 target = place.localPosition;
                    _citizenController.CityManager.JobPlaces[targetPlace][place] = true;
                    return new Vector3(target.x, 0, target.y);
                }

                ManualFinish();
                return Vector3.zero;
            }

            return _citizenController.CityManager.GetFreePosition();
        }

        /// <summary>
        /// Steps run strictly in order, since only the first unfinished one advances per call. Once
        /// none remain, it frees every claimed slot, clears the claims, marks the job finished and
        /// runs the finish action.
        /// </summary>
        public void Do(float deltaTime)
        {
            for (int i = 0; i < _steps.Count; i++)
            {
                if (!_steps[i].IsFinished)
                {
                    _steps[i].Step(deltaTime);
                    return;
                }
            }

            foreach (KeyValuePair<string, Transform> entry in _jobPlacesTransforms)
                _citizenController.CityManager.JobPlaces[entry.Key][entry.Value] = false;
            _jobPlacesTransforms.Clear();
            IsFinished = true;
            OnFinished();
        }

        private void OnFinished()
        {
            // Only the "hide" tag has an effect; any other tag does nothing.
            if (_onFinished == "hide") _citizenController.SetState(CitizenAction.Hide, Vector3.zero);
        }

        /// <summary>
        /// This and the other Pause overload affect only the current step; later steps are
        /// untouched.
        /// </summary>
        public void Pause(float time)
        {
            for (int i = 0; i < _steps.Count; i++)
                if (!_steps[i].IsFinished)
                {
                    _steps[i].Pause(time);
                    return;
                }
        }

        public void Pause()
        {
            for (int i = 0; i < _steps.Count; i++)
                if (!_steps[i].IsFinished)
                {
                    _steps[i].Pause();
                    return;
                }
        }

        public void Resume()
        {
            for (int i = 0; i < _steps.Count; i++)
                if (!_steps[i].IsFinished)
                {
                    _steps[i].Resume();
                    return;
                }
        }

        /// <summary>
        /// Ends every remaining step at once, stops the citizen, frees its claimed slots in
        /// JobPlaces and runs the finish action.
        /// </summary>
        public void ManualFinish()
        {
            for (int i = 0; i < _steps.Count; i++)
                if (!_steps[i].IsFinished)
                    _steps[i].ManualFinish();

            _citizenController.SetSpeed(0);
            if (_jobPlacesTransforms.Count > 0)
                foreach (KeyValuePair<string, Transform> entry in _jobPlacesTransforms)
                    _citizenController.CityManager.JobPlaces[entry.Key][entry.Value] = false;

            IsFinished = true;
            OnFinished();
        }
    }
}
