// Stands in for the Unity engine: ParticleSystem and ParticleSystemRenderer. It draws nothing and emits on its own
// nothing; the particles that Emit or SetParticles give it move by their velocity and age each frame.
// A system plays for its duration (or until Stop when it loops).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace
    {
        Local,
        World
    }

    /// <summary>
    /// Unlike Unity's ParticleSystem, Play emits nothing on its own: emissionRate and
    /// enableEmission are stored but never read, so particles come only from Emit or SetParticles.
    /// </summary>
    public class ParticleSystem : Component, IFrameUpdate
    {
        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float lifetime { get; set; }
            public float startLifetime { get; set; }
        }

        [NonSerialized]
        List<Particle> particles = new List<Particle>();
        [NonSerialized]
        bool playing;
        [NonSerialized]
        float playEnd;

        public float duration { get; set; } = 1f;

        public bool loop { get; set; }

        public float emissionRate { get; set; } = 10f;

        public bool enableEmission { get; set; } = true;

        public int maxParticles { get; set; } = 1000;

        public float startLifetime { get; set; } = 1f;

        public float startSize { get; set; } = 1f;

        public ParticleSystemSimulationSpace simulationSpace { get; set; }

        public bool isPlaying
        {
            get { return playing && (loop || Time.time < playEnd); }
        }

        public int particleCount
        {
            get { return particles.Count; }
        }

        IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            if (!withChildren)
                return new[] { this };
            return GetComponentsInChildren<ParticleSystem>(true);
        }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.playing = true;
                ps.playEnd = Time.time + ps.duration;
            }
        }

        public void Stop()
        {
            Stop(true);
        }

        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
                ps.playing = false;
        }

        public bool IsAlive()
        {
            return IsAlive(true);
        }

        public bool IsAlive(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps.isPlaying || ps.particles.Count > 0)
                    return true;
            }
            return false;
        }

        public void Emit(int count)
        {
            // Emitted particles get zero velocity and the start lifetime, at the transform's
            // position in World space or at the origin in Local space; Unity instead places them
            // by the shape module and gives them a start speed and size.
            Vector3 at = simulationSpace == ParticleSystemSimulationSpace.World ? transform.position : Vector3.zero;
            for (int i = 0; i < count && particles.Count < maxParticles; i++)
                particles.Add(new Particle { position = at, lifetime = startLifetime, startLifetime = startLifetime });
        }

        public int GetParticles(Particle[] buffer)
        {
            int n = System.Math.Min(buffer.Length, particles.Count);
            particles.CopyTo(0, buffer, 0, n);
            return n;
        }

        public void SetParticles(Particle[] buffer, int size)
        {
            particles = new List<Particle>();
            for (int i = 0; i < size && i < buffer.Length; i++)
            {
                if (buffer[i].lifetime > 0f)
                    particles.Add(buffer[i]);
            }
        }

        void IFrameUpdate.FrameUpdate()
        {
            if (particles.Count == 0)
                return;
            float dt = Time.deltaTime;
            List<Particle> alive = new List<Particle>(particles.Count);
            foreach (Particle p in particles)
            {
                Particle q = p;
                q.lifetime -= dt;
                q.position += q.velocity * dt;
                if (q.lifetime > 0f)
                    alive.Add(q);
            }
            particles = alive;
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public Mesh mesh { get; set; }
    }
}
