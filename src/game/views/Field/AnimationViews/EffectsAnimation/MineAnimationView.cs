/*
 * Plays a particle burst steered toward a target transform. Once the particles have died out, it
 * plays the target building's collect animation and reports finishing. Init moves the view to its
 * parent's origin and hides the particles; SetMesh, SetAmount and SetTarget configure the burst,
 * and Animate only activates and starts it. Update polls the system every frame and resets
 * _collected while particles are alive, so each burst triggers the collect step at most once.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.modelsView.match3;
using Assets.game.stateManager;
using Assets.game.views.Builder.Buildings;
using Assets.game.views.Field.AnimationViews.EffectsAnimation.Custom;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.EffectsAnimation
{
    public class MineAnimationView : AnimationView
    {
        public ParticleSystem Particles;
        public ParticleToAim ParticlesToAim;
        public List<Mesh> Meshes = new List<Mesh>();

        private UiBuildingView _buildingView;
        private bool _collected;

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters = null)
        {
            base.Init(stateManager, parameters);

            transform.localPosition = Vector3.zero;
            Particles.gameObject.SetActive(false);
        }

        public void SetMesh(string meshName)
        {
            // Find returns null when no mesh has that name, which leaves the particle renderer
            // with no mesh.
            var mesh = Meshes.Find(x => x.name == meshName);
            Particles.GetComponent<ParticleSystemRenderer>().mesh = mesh;
        }

        public void SetAmount(int amount)
        {
            // The amount is clamped to 6..50, so 3 becomes 6 and 80 becomes 50. The result is used
            // both as the particle cap and as the emission rate per second.
            if (amount > 50)
                amount = 50;
            if(amount < 6)
                amount = 6;

            Particles.maxParticles = amount;
            Particles.emissionRate = amount;
        }

        public void SetTarget(UiBuildingView buildingView)
        {
            _buildingView = buildingView;
            ParticlesToAim.Aim = _buildingView.transform;
        }

        /// <summary>
        /// This overload leaves _buildingView unset, so ShowCollect returns early: no collect
        /// animation plays and OnFinishing is not called.
        /// </summary>
        public void SetTarget(Transform trans)
        {
            ParticlesToAim.Aim = trans;
        }

        protected override IEnumerator Animate()
        {
            Particles.gameObject.SetActive(true);
            Particles.Play();
            yield break;
        }

        private void ShowCollect()
        {
            if (_collected || _buildingView == null)
            {
                return;
            }

            // The flag is set before playing, so the next Update frames do not restart the
            // animation.
            _collected = true;
            _buildingView.GetComponent<Animator>().Play("Building_Collect");

            OnFinishing();
        }

        private void Update()
        {
            if (Particles.IsAlive())
            {
                _collected = false;
            }
            else
            {
                ShowCollect();
            }
        }
    }
}
