/*
 * Spawns one animated prefab under ObjectPlacer and runs an endless loop that waits a random
 * interval. Each time, with some chance, it moves the placer to a random point inside the zone
 * widget, optionally mirrors it, and fires the animator's Appear trigger. The loop starts only if
 * the spawned object has an Animator.
 */
using UnityEngine;
using System.Collections;

namespace Assets.game.views.Backgrounds
{
    public class UiRandomAnimObjectAppear : MonoBehaviour
    {



        public GameObject ObjectPrefab;
        public UIWidget ObjectAppearZone;
        public GameObject ObjectPlacer;

        public float MinWaitTime;
        public float MaxWaitTime;
        public float AppearChance;
        public bool RandomMirrorObj;


        private Animator _objectAnimator;

        private float _appearZoneWidthHalf;
        private float _appearZoneHeightHalf;




        private void Start()
        {
            _objectAnimator = NGUITools.AddChild(ObjectPlacer, ObjectPrefab).GetComponent<Animator>();

            if (_objectAnimator != null)
            {
                // Without a zone the half sizes stay zero, so the object always appears at the
                // placer's origin.
                if (ObjectAppearZone != null)
                {
                    _appearZoneWidthHalf = ObjectAppearZone.width / 2f;
                    _appearZoneHeightHalf = ObjectAppearZone.height / 2f;
                }

                StartCoroutine(StartAnimation());
            }
        }


        private IEnumerator StartAnimation()
        {
            while (true)
            {
                float waitTime = UnityEngine.Random.Range(MinWaitTime, MaxWaitTime);
                yield return new WaitForSeconds(waitTime);

                // AppearChance works as a percentage: Range(0, 100) returns integers from 0 to 99,
                // so a value of 30 passes on 30 of 100 rolls and 100 or more passes every time.
                if (UnityEngine.Random.Range(0, 100) < AppearChance)
                {
                    ObjectPlacer.transform.localPosition = new Vector3(UnityEngine.Random.Range(-_appearZoneWidthHalf, _appearZoneWidthHalf), UnityEngine.Random.Range(-_appearZoneHeightHalf, _appearZoneHeightHalf), 0);

                    if (RandomMirrorObj)
                    {
                        // A 180-degree turn about Y flips the object horizontally on roughly half
                        // the appearances.
                        ObjectPlacer.transform.localRotation = Quaternion.Euler(0, UnityEngine.Random.Range(0, 100) >= 50 ? 0 : 180, 0);
                    }

                    _objectAnimator.SetTrigger("Appear");
                }
            }
        }


        private void OnDestroy()
        {
            StopAllCoroutines();
        }
    }
}
