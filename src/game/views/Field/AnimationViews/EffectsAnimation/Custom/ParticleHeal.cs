/*
 * Each frame, turns particle velocities toward a unit vector aimed at Aim, with a pull that grows
 * over the first second of each particle's life. It also moves HealParticle to the particles'
 * positions. On arrival within 0.02, it removes the particle, stops HealParticle's system and
 * invokes OnFinished the first time.
 */
using UnityEngine;
using System;

namespace Assets.game.views.Field.AnimationViews.EffectsAnimation.Custom
{
    public class ParticleHeal : MonoBehaviour
    {
        public Vector3 Aim;

        public GameObject HealParticle;

        public float LerpTime = 0.2f;

        public Action OnFinished;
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
                Vector3 p3 = m_Particles[i].position - Aim;
                p3 = -p3.normalized;

                // The blend weight is LerpTime times the elapsed life clamped to 1. Example: with
                // LerpTime 0.2, it is 0.1 at 0.5 s old and stays at 0.2 from 1 s on.
                m_Particles[i].velocity = Vector3.Lerp(m_Particles[i].velocity, p3, LerpTime * Mathf.Clamp01(m_Particles[i].startLifetime - m_Particles[i].lifetime));
                // Written for every particle in turn, so with several particles HealParticle ends
                // the frame at the last one's position.
                HealParticle.transform.position = m_Particles[i].position;

                float dist = (m_Particles[i].position - Aim).magnitude;

                if (dist <= 0.02f)
                {
                    m_Particles[i].lifetime = 0;
                    HealParticle.GetComponent<ParticleSystem>().Stop();
                    // OnFinished fires only for the first particle that arrives; later arrivals
                    // still stop HealParticle and are removed.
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
