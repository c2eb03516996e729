/*
 * Each frame, it reads the live particles of the attached ParticleSystem and, once each one's
 * remaining lifetime drops below the TimeToStart fraction, damps its velocity and pulls it a
 * growing share of the way along a bowed quadratic curve toward Aim. Particles within 0.02 of Aim
 * are removed, and the changed particles are written back each frame.
 */
using UnityEngine;
using System;

namespace Assets.game.views.Field.AnimationViews.EffectsAnimation.Custom
{
    public class ParticleFireball : MonoBehaviour
    {
        public Vector3 Aim;

        public float TimeToStart;
        public float LerpTime;
        public float LerpSpeedTime = 0.005f;

        void Update()
        {
            GoToAimPosition();
        }

        private void GoToAimPosition()
        {
            // The buffer is sized one above the current count; GetParticles fills it and returns
            // how many particles are really live.
            ParticleSystem.Particle[] m_Particles = new ParticleSystem.Particle[GetComponent<ParticleSystem>().particleCount + 1];
            int count = GetComponent<ParticleSystem>().GetParticles(m_Particles);

            for (int i = 0; i < count; i++)
            {
                Vector3 middle = GetMiddle(m_Particles[i].position, Aim);

                // lifetime counts down, so speedUp is the elapsed fraction of life, from 0 at
                // birth to 1 at death.
                float speedUp = (m_Particles[i].startLifetime - m_Particles[i].lifetime) / m_Particles[i].startLifetime;
                // Example: with TimeToStart 0.6 and a 2 s life, steering starts once under 1.2 s
                // remain, when speedUp is already 0.4.
                if (m_Particles[i].lifetime < m_Particles[i].startLifetime * TimeToStart)
                {
                    m_Particles[i].velocity *= 1 - speedUp;
                    // The curve step is LerpTime·(0.4+speedUp)^5, so at speedUp 0.4 it is
                    // LerpTime·0.33 and at 0.6 it is LerpTime·1. The result comes back as a
                    // Vector2, so the particle's z becomes 0.
                    m_Particles[i].position = SplineAnimation.SquareSplineDraw2D(m_Particles[i].position, middle, 
                        Aim, ((LerpTime) * Mathf.Pow(0.4f + speedUp, 5)));
                }
                if ((m_Particles[i].position - Aim).magnitude <= 0.02f)
                {
                    // A lifetime of 0 makes the system drop the particle.
                    m_Particles[i].lifetime = 0;
                }
            }

            GetComponent<ParticleSystem>().SetParticles(m_Particles, count);
        }

        /// <summary>
        /// Returns the midpoint pushed sideways by 1/8 of the flat distance. The side is picked by
        /// x direction, so start (0,0) and end (8,0) give (4,1), and the reverse trip also gives
        /// (4,1). Nearly vertical paths, where x differs by under 0.05, are pushed along the
        /// direction itself.
        /// </summary>
        private Vector3 GetMiddle(Vector3 start, Vector3 end)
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
            Vector3 point = middle + normalPerp * len.magnitude / 8;
            point.z = 0;
            return point;
        }
    }
}
