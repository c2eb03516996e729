/*
 * Outlines the dome booster's target area with beacons and walls. GetAreaPoints builds the outline
 * as segments held in Vector4s, with x and y as the start and z and w as the end. It keeps only
 * square edges that no two target cells share, then joins collinear pieces. Animate drops a beacon
 * at each segment start, waits 0.32 s and raises a wall along each segment, keeping the walls so
 * FlashingWalls can blink them.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.match3;
using Assets.game.match3.model;
using Assets.game.match3.model.boosters;
using Assets.game.views.Field.ElementControllers;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
    public class DomeBoosterAnimationView : BoosterAnimationView
    {
        private DomeBooster _domeBooster;

        private readonly List<WallController> _walls = new List<WallController>();
        private readonly List<Vector4> _areaVectors = new List<Vector4>();
	    public GameObject Beacon;
	    public GameObject Wall;
	    public GameObject Place;

        public override void Init(stateManager.StateManager stateManager, System.Collections.Generic.Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            _domeBooster = _booster as DomeBooster;
            GetAreaPoints();
        }

        private void GetAreaPoints()
        {
            // Targets come from the DomeBooster itself, not from _targetCells. An edge already
            // present in either direction lies between two targets and is removed, so two
            // side-by-side cells give 8 edges, drop the shared pair and leave 6.
            var targetCells = _domeBooster.Targets;
            foreach (var cell in targetCells)
            {
                var cellVectors = ElementView.GetSquareVectors(cell.Id);
                foreach (var vector in cellVectors)
                {
                    var comparedResult = _areaVectors.FindAll(obj => Compare(vector, obj));
                    if (comparedResult.Count > 0)
                    {
                        foreach (var oppositeVector in comparedResult)
                            _areaVectors.Remove(oppositeVector);
                    }
                    else
                        _areaVectors.Add(vector);
                }
            }
            // Each merge changes _areaVectors inside the foreach, so the loop breaks and rescans
            // from the start until a full pass finds nothing to merge.
            bool needToReiterate = true;
            while (needToReiterate)
            {
                needToReiterate = false;
                foreach (var vector in _areaVectors)
                {
                    var lineVectors = _areaVectors.FindAll(obj => CanMerge(vector, obj));
                    if (lineVectors.Count > 0)
                    {
                        foreach (var line in lineVectors)
                        {
                            _areaVectors.Remove(line);
                            _areaVectors.Remove(vector);
                            _areaVectors.Add(Merge(line, vector));
                            needToReiterate = true;
                            break;
                        }
                    }
                    if (needToReiterate)
                        break;
                }
            }
        }

        private bool Compare(Vector4 first, Vector4 second)
        {
            // Edges match whether they are stored in the same order or reversed.
            return first == second || first == new Vector4(second.z, second.w, second.x, second.y); 
        }

        private bool CanMerge(Vector4 first, Vector4 second)
        {
            // Direction is start minus end, normalized. Unity's Vector2 == compares approximately,
            // so nearly equal directions count as parallel, and the segments must also meet end to
            // start.
            Vector2 firstDirection = (new Vector2(first.x, first.y) - new Vector2(first.z, first.w)).normalized;
            Vector2 secondDirection = (new Vector2(second.x, second.y) - new Vector2(second.z, second.w)).normalized;
            return first != second && firstDirection == secondDirection && (new Vector2(first.x, first.y) == new Vector2(second.z, second.w)
                          || new Vector2(second.x, second.y) == new Vector2(first.z, first.w));
        }

        /// <summary>
        /// Joins two chained segments into one running from the earlier start to the later end; for
        /// example, (0,0,1,0) and (1,0,2,0) give (0,0,2,0).
        /// </summary>
        private Vector4 Merge(Vector4 first, Vector4 second)
        {
            return new Vector2(first.x, first.y) == new Vector2(second.z, second.w)
                ? new Vector4(second.x, second.y, first.z, first.w)
                : new Vector4(first.x, first.y, second.z, second.w);
        }

        protected override IEnumerator Animate()
        {
	        foreach (var areaPoint in _areaVectors)
	        {
				// If the Beacon or Place reference is missing, the beacon for that segment is
				// skipped and the loop goes on.
				if (Beacon == null || Place == null)
		        {
			        continue;
		        }
		        GameObject beacon = NGUITools.AddChild(Place, Beacon);
		        var resPos = new Vector3(areaPoint.x, areaPoint.y);
		        beacon.SetActive(true);
		        BeaconController beaconVc = beacon.GetComponent<BeaconController>();
		        // The beacon receives a point 140 units above the segment start, followed by the
		        // start itself.
		        beaconVc.Init(resPos + new Vector3(0, 140f, 0), resPos);
	        }
            yield return new WaitForSeconds(0.32f);
            foreach (var areaPoint in _areaVectors)
            {
            	if (Wall == null || Place == null)
				{
					continue;
				}
				GameObject wall = NGUITools.AddChild(Place, Wall);
				WallController wallVc = wall.GetComponent<WallController>();
				_walls.Add(wallVc);
				wall.SetActive(true);
				wallVc.Init(new Vector3(areaPoint.x, areaPoint.y), new Vector3(areaPoint.z, areaPoint.w));
            }
        }
	    /// <summary>
	    /// Only walls that Animate has created are blinked; before that, the list is empty.
	    /// </summary>
	    public void FlashingWalls()
	    {
		    foreach (var wallController in _walls)
		    {
			    wallController.Blink();
		    }
	    }
	    protected override void OnStopped()
        {
            DoDestroy();
        }
    }
}
