/*
 * Each frame, steers every particle that still has more than 0.5 s of life by easing its velocity
 * toward a 1.2-length vector pointing at Aim. A particle that comes within 0.02 of Aim, with under
 * 99 s left, has its lifetime set to 0.5, which also ends its steering. The first such arrival
 * invokes OnFinished once.
 */
using UnityEngine;
using System;

namespace Assets.game.views.Field.AnimationViews.EffectsAnimation.Custom
{
    public class ParticleFirefly : MonoBehaviour
    {
        public Vector3 Aim;

        public GameObject HealParticle;

        public float LerpTime = 0.2f;

        public Action OnFinished;
        /// <summary>
        /// Set on the first arrival and never reset, so OnFinished fires at most once per
        /// component.
        /// </summary>
        bool isFinished = false;


        void Update()
        {
            GoToAimPosition();
        }

        private void GoToAimPosition()
        {
            ParticleSystem.Particle[] m_Particles = new ParticleSystem.Particle[GetComponent<ParticleSystem>().particleCount + 1];
            int count = GetComponent<ParticleSystem>().GetParticles(m_Particles);

            for (int i = 0; i < count; i++)
            {
                Vector3 p3;
                // Only particles with more than 0.5 s of life are steered, which is why arrival
                // sets lifetime to exactly 0.5.
                if (m_Particles[i].lifetime > 0.5f)
                {
                    p3 = -1.2f * (m_Particles[i].position - Aim).normalized;
                    // LerpTime 0.2 moves the velocity 20% of the way toward the aim vector each
                    // frame, so the turn toward Aim is gradual and depends on frame rate.
                    m_Particles[i].velocity = Vector3.Lerp(m_Particles[i].velocity, p3, LerpTime);
                }

                    float dist = (m_Particles[i].position - Aim).magnitude;

                if (dist <= 0.02f & m_Particles[i].lifetime < 99)
                {
                    m_Particles[i].lifetime = 0.5f;
                    if (!isFinished)
                    {
                        if (OnFinished != null)
                        {
                            OnFinished();
                        }
                        isFinished = true;
                    }
                }
            }

            GetComponent<ParticleSystem>().SetParticles(m_Particles, count);
        }
    }
}
