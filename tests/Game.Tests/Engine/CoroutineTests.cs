using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests.Engine
{
    public class CoroutineTests
    {
        [Fact]
        public void The_games_RequirementText_waits_its_seconds_then_fades_one_step_a_frame()
        {
            EngineLoop.Reset();
            GameObject go = new GameObject("Requirement");
            RequirementText text = go.AddComponent<RequirementText>();
            text.TextLabel = go.AddComponent<TextMesh>();
            text.WaitForHideText = 1f;
            text.SpeedHide = 0.25f;

            text.Init("Needs level 5");
            EngineLoop.RunFrames(3, 0.25f);

            Assert.Equal("Needs level 5", text.TextLabel.text);
            Assert.Equal(1f, text.TextLabel.color.a);
            EngineLoop.Frame(0.25f);
            Assert.Equal(0.75f, text.TextLabel.color.a);
            EngineLoop.RunFrames(3, 0.25f);
            Assert.Equal(0f, text.TextLabel.color.a);
        }

        class Steps : MonoBehaviour
        {
            public readonly List<string> Log = new List<string>();
            public int Ticks;

            public IEnumerator Outer()
            {
                Log.Add("outer");
                yield return Inner();
                Log.Add("after inner " + Time.frameCount);
                yield return StartCoroutine(Waiting());
                Log.Add("after waiting " + Time.frameCount);
            }

            IEnumerator Inner()
            {
                yield return null;
                Log.Add("inner " + Time.frameCount);
                yield return null;
            }

            IEnumerator Waiting()
            {
                yield return new WaitForSeconds(0.5f);
                Log.Add("waited " + Time.frameCount);
            }

            public IEnumerator Forever()
            {
                while (true)
                {
                    Ticks++;
                    yield return null;
                }
            }
        }

        [Fact]
        public void Nested_enumerators_and_yielded_coroutines_resume_their_caller_and_stopping_ends_them()
        {
            EngineLoop.Reset();
            Steps steps = new GameObject("Steps").AddComponent<Steps>();

            steps.StartCoroutine(steps.Outer());
            EngineLoop.RunFrames(5, 0.25f);

            Assert.Equal(new[] { "outer", "inner 1", "after inner 2", "waited 4", "after waiting 4" }, steps.Log);

            Coroutine forever = steps.StartCoroutine(steps.Forever());
            EngineLoop.RunFrames(2);
            steps.StopCoroutine(forever);
            EngineLoop.RunFrames(2);
            Assert.Equal(3, steps.Ticks);

            steps.StartCoroutine(steps.Forever());
            steps.gameObject.SetActive(false);
            steps.gameObject.SetActive(true);
            EngineLoop.RunFrames(2);
            Assert.Equal(4, steps.Ticks);
        }

        [Fact]
        public void Destroy_happens_at_the_end_of_the_frame_and_then_the_object_equals_null()
        {
            EngineLoop.Reset();
            GameObject parent = new GameObject("Parent");
            GameObject child = new GameObject("Child");
            child.transform.SetParent(parent.transform);
            GameObject later = new GameObject("Later");

            Object.Destroy(parent);
            Object.Destroy(later, 0.5f);

            Assert.True(parent != null);
            Assert.Same(child, GameObject.Find("Parent/Child"));
            EngineLoop.Frame(0.25f);
            Assert.True(parent == null);
            Assert.False(child);
            Assert.False(ReferenceEquals(child, null));
            Assert.Null(GameObject.Find("Child"));
            Assert.True(later);
            EngineLoop.Frame(0.25f);
            Assert.False(later);

            GameObject holder = new GameObject("Holder");
            Object.DestroyImmediate(holder.AddComponent<TextMesh>());
            Assert.Null(holder.GetComponent<TextMesh>());
        }

        [Fact]
        public void Random_Range_excludes_the_int_maximum_and_keeps_floats_within_both_bounds()
        {
            int[] seen = new int[4];
            for (int i = 0; i < 2000; i++)
            {
                seen[UnityEngine.Random.Range(0, 3)]++;
                float f = UnityEngine.Random.Range(1f, 2f);
                Assert.InRange(f, 1f, 2f);
            }

            Assert.All(new[] { seen[0], seen[1], seen[2] }, n => Assert.True(n > 0));
            Assert.Equal(0, seen[3]);
            Assert.Equal(5, UnityEngine.Random.Range(5, 5));
        }
    }
}
