using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests.Engine
{
    public class LifecycleTests
    {
        class Recorder : MonoBehaviour
        {
            public static readonly List<string> Log = new List<string>();

            void Awake() { Log.Add(name + ".Awake"); }
            void OnEnable() { Log.Add(name + ".OnEnable"); }
            void Start() { Log.Add(name + ".Start"); }
            void Update() { Log.Add(name + ".Update"); }
            void LateUpdate() { Log.Add(name + ".LateUpdate"); }
            void OnDisable() { Log.Add(name + ".OnDisable"); }
            void OnDestroy() { Log.Add(name + ".OnDestroy"); }
        }

        [Fact]
        public void Messages_follow_activation_and_Start_comes_before_the_first_Update()
        {
            EngineLoop.Reset();
            Recorder.Log.Clear();
            GameObject a = new GameObject("a");
            a.AddComponent<Recorder>();
            GameObject b = new GameObject("b");
            b.SetActive(false);
            b.AddComponent<Recorder>();
            Assert.Equal(new[] { "a.Awake", "a.OnEnable" }, Recorder.Log);

            EngineLoop.Frame();
            Assert.Equal(new[] { "a.Awake", "a.OnEnable", "a.Start", "a.Update", "a.LateUpdate" }, Recorder.Log);

            Recorder.Log.Clear();
            a.GetComponent<Recorder>().enabled = false;
            b.SetActive(true);
            EngineLoop.Frame();
            a.SetActive(false);
            Assert.Equal(new[] { "a.OnDisable", "b.Awake", "b.OnEnable", "b.Start", "b.Update", "b.LateUpdate" }, Recorder.Log);

            Recorder.Log.Clear();
            b.transform.SetParent(a.transform);
            Object.Destroy(a);
            Assert.Equal(new[] { "b.OnDisable" }, Recorder.Log);
            EngineLoop.Frame();
            Assert.Equal(new[] { "b.OnDisable", "a.OnDestroy", "b.OnDestroy" }, Recorder.Log);
        }

        [Fact]
        public void The_games_followTransform_finds_its_agent_in_Start_and_walks_it_toward_the_target()
        {
            EngineLoop.Reset();
            GameObject target = new GameObject("Target");
            target.transform.position = new Vector3(10f, 0f, 0f);
            GameObject walker = new GameObject("Walker");
            NavMeshAgent agent = walker.AddComponent<NavMeshAgent>();
            agent.speed = 6f;
            walker.AddComponent<followTransform>().followObj = target.transform;

            EngineLoop.RunFrames(60);

            Assert.Equal(6f, walker.transform.position.x, 3);
            EngineLoop.RunFrames(45);
            Assert.Equal(new Vector3(10f, 0f, 0f), walker.transform.position);
        }

        class Spawner : MonoBehaviour
        {
            public int Ticks;

            void Tick() { Ticks++; }
        }

        [Fact]
        public void Invoke_fires_once_after_its_delay_and_InvokeRepeating_until_cancelled()
        {
            EngineLoop.Reset();
            Spawner once = new GameObject("Once").AddComponent<Spawner>();
            Spawner repeating = new GameObject("Repeating").AddComponent<Spawner>();
            once.Invoke("Tick", 0.5f);
            repeating.InvokeRepeating("Tick", 0f, 0.25f);

            EngineLoop.RunFrames(29);
            Assert.Equal(0, once.Ticks);
            EngineLoop.RunFrames(29);
            Assert.Equal(1, once.Ticks);
            Assert.Equal(4, repeating.Ticks);

            repeating.CancelInvoke("Tick");
            EngineLoop.RunFrames(60);
            Assert.Equal(1, once.Ticks);
            Assert.Equal(4, repeating.Ticks);
        }
    }
}
