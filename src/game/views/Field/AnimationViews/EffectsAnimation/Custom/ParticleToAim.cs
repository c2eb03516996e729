/*
 * Steers the attached system's particles toward a target Transform in phases chosen by the
 * fraction of life remaining, and does nothing while Aim is null. Early on, the velocity is eased
 * toward a computed vector. Later, the velocity is zeroed and the particle is pulled 10%, then
 * 15%, then 25% of the way per frame along a curve bowed to one side. Particles within 0.05 of the
 * target are removed.
 */
using UnityEngine;
using System;

namespace Assets.game.views.Field.AnimationViews.EffectsAnimation.Custom
{
    public class ParticleToAim : MonoBehaviour
    {
        public Transform Aim;
        Vector3 nulVector = new Vector3(0, 0, 0);

        void Update()
        {
            if (Aim == null)
            {
                return;
            }

			GoToAimPosition();
        }

        private void GoToAimPosition()
        {
            ParticleSystem.Particle[] m_Particles = new ParticleSystem.Particle[GetComponent<ParticleSystem>().particleCount + 1];
            int count = GetComponent<ParticleSystem>().GetParticles(m_Particles);

            for (int i = 0; i < count; i++)
            {

                // Recomputed per particle per frame from its current position, so the bowed path
                // keeps bending as the particle moves.
                Vector3 middle = GetMiddle(m_Particles[i].position, Aim.position);

                // The checks run from the smallest remaining fraction upward, so each particle
                // falls into the tightest phase it has reached: under 20% gets 0.25, 20–40% gets
                // 0.15, and 40–70% gets 0.1.
                if (m_Particles[i].lifetime < m_Particles[i].startLifetime * 0.2f)
                {
                    // Unlike the two middle phases, this one leaves the velocity as it is.
                    m_Particles[i].position = SplineAnimation.SquareSplineDraw2D(m_Particles[i].position, middle, Aim.position,
                        0.25f);
                }
                else if (m_Particles[i].lifetime < m_Particles[i].startLifetime * 0.4f)
                {
                    m_Particles[i].velocity = nulVector;
                    m_Particles[i].position = SplineAnimation.SquareSplineDraw2D(m_Particles[i].position, middle, Aim.position,
                        0.15f);
                }
                else if (m_Particles[i].lifetime < m_Particles[i].startLifetime * 0.7f)
                {
                    m_Particles[i].velocity = nulVector;
                        m_Particles[i].position = SplineAnimation.SquareSplineDraw2D(m_Particles[i].position, middle, Aim.position,
                            0.1f);
                }
                else
                {
                    // A Lerp with t = 1 yields Aim.position, so vel is the target's position
                    // divided by startLifetime; for example, a target at (2,4,0) with a 2 s life
                    // gives (1,2,0).
                    var vel = (1f / m_Particles[i].startLifetime) * Vector3.Lerp(m_Particles[i].position, Aim.position, 1);
                    m_Particles[i].velocity = Vector3.Lerp(m_Particles[i].velocity, vel, 0.2f);
                }

                if ((m_Particles[i].position - Aim.position).magnitude <= 0.05f)
                {
                    // A negative lifetime makes the system drop the particle when it is written
                    // back.
                    m_Particles[i].lifetime = -1;
                }
            }

            GetComponent<ParticleSystem>().SetParticles(m_Particles, count);
        }

        /// <summary>
        /// Returns the midpoint pushed sideways by a quarter of the flat distance; for example,
        /// start (0,0) and end (4,0) give (2,1). Nearly vertical paths, where x differs by under
        /// 0.05, are pushed along the direction instead.
        /// </summary>
        Vector3 GetMiddle(Vector3 start, Vector3 end)
        {
            Vector3 middle = SplineAnimation.LineMiddle(start, end);
            middle.z = 0;
            Vector3 len = (end - start);
            len.z = 0;
            Vector3 normal = len.normalized;
            normal.z = 0;
            Vector3 normalPerp;
            if (Math.Abs(start.x - end.x) < 0.05f)
            {
                normalPerp = normal;
            }
            else
            {
                normalPerp = (start.x < end.x) ? new Vector3(-normal.y, normal.x) : new Vector3(normal.y, -normal.x);
            }
            Vector3 point = middle + normalPerp * len.magnitude / 4;
            point.z = 0;
            return point;
        }
    }
}
