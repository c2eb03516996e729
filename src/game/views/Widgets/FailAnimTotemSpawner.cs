/*
 * Plays a failure effect. After a delay it spawns a fixed number of element objects at random
 * points and removes their ElementView so they are only visuals. Each element plays a left or
 * right water-fall animation depending on which half of the point array it landed in.
 * SpawnElements must run first, because the coroutine uses the stored state manager to create the
 * children.
 */
using System.Collections;
using Assets.game.stateManager;
using Assets.game.views.Field;
using UnityEngine;

namespace Assets.game.views.Widgets
{
	public class FailAnimTotemSpawner : MonoBehaviour
	{
		public GameObject[] TotemsFallIntoWaterPoints;

		private int _fallIntoWaterCount;
		private StateManager _stateManager;

		public void SpawnElements(StateManager stateManager)
		{
			_stateManager = stateManager;
			var checkFailTime = 1.5f;
			var delay = 2;
			_fallIntoWaterCount = 8;
			StartCoroutine(SpawnFallingIntoWater(checkFailTime, delay));
		}

		private IEnumerator SpawnFallingIntoWater(float spawnTime, float delay)
		{
			yield return new WaitForSeconds(delay);

			// 1.5 s spread over 8 spawns gives 0.1875 s between spawns.
			var delayBeforeSpawn = spawnTime / _fallIntoWaterCount;
			// Half the point count rounded down: 5 points give 2, so indices 0 and 1 play the left
			// animation.
			var middlePoint = (TotemsFallIntoWaterPoints.Length - TotemsFallIntoWaterPoints.Length % 2) / 2;

			for (var i = 0; i < _fallIntoWaterCount; i++)
			{
				var randomPoint = Random.Range(0, TotemsFallIntoWaterPoints.Length - 1);
				// Integer Random.Range excludes its upper bound, so element ids run from 0 to 5.
				var randomId = Random.Range(0, 6);

				var go = _stateManager.Display.AddChild(TotemsFallIntoWaterPoints[randomPoint].gameObject, "element_" + randomId);
				var elementView = go.GetComponent<ElementView>();
				Destroy(elementView);

				// The element is reparented to the point and its local position and scale are
				// reset, so it sits at the point with only a horizontal jitter of up to 20 units.
				go.transform.parent = TotemsFallIntoWaterPoints[randomPoint].transform;
				var spawnPos = Vector3.zero;
				spawnPos.x += Random.Range(-20f, 20f);
				go.transform.localPosition = spawnPos;
				go.transform.localScale = Vector3.one;

				var elementAnimator = go.GetComponent<Animator>();
				if (randomPoint < middlePoint)
					elementAnimator.Play("Fall_Water_Left");
				else
					elementAnimator.Play("Fall_Water_Right");

				yield return new WaitForSeconds(delayBeforeSpawn);
			}
		}
	}
}
