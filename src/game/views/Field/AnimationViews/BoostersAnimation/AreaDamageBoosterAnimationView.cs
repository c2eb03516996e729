/*
 * Plays an area-damage particle effect centred on the booster's first target cell, with its sizes
 * scaled in Init to the screen's aspect ratio. Animate calls OnFinishing after a short wait and
 * Stop 1.5 s later, and OnStopped destroys the view.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.match3.model;
using Assets.game.views.Field.AnimationViews.BoostersAnimation;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
    class AreaDamageBoosterAnimationView : BoosterAnimationView
    {
        public ParticleSystem Particles;
        public ParticleSystem BurnOut;

        private float _time;

        public override void Init(stateManager.StateManager stateManager, System.Collections.Generic.Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            Match3Cell cell = _booster.Map[_targetCells[0]];

	        int col = cell.Col;
	        int row = cell.Row;
	        Vector2 offset = new Vector2((float) col, (float) row);
	        Vector3 position = ElementView.TransformColRowToPosition(offset);
	        transform.localPosition = position;

			// size multiplies the particle lifetime and start sizes. A 1920x1080 landscape screen
			// gives 1.78, a 1080x1920 portrait gives 1920/1080/1.777778 ≈ 1.0, and a taller
			// 1080x2340 portrait gives about 1.22.
			float size;
			if(ScreenInfo.IsHorizontal)
				size = ScreenInfo.CurrentResolution.x / ScreenInfo.CurrentResolution.y;
			else
			{
				size = ScreenInfo.CurrentResolution.y / ScreenInfo.CurrentResolution.x / 1.777778f;
			}

			Particles.startLifetime *= size; 
			Particles.startSize *= size;
			BurnOut.startSize *= size;
        }

        protected override IEnumerator Animate()
        {
            PlaySound();
            Particles.gameObject.SetActive(true);
            Particles.Play();
            yield return new WaitForSeconds(_time + 0.3f);
            OnFinishing();
            yield return new WaitForSeconds(1.5f);

            Stop();
        }

        protected override void OnStopped()
        {
            DoDestroy();
        }
    }
}
