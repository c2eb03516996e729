/*
 * Drives a ship widget's animator triggers, position tweens, sail sprite, particle spawners and
 * sounds. Init must run before any method that plays a sound or spawns totems, because those read
 * the stored state manager. StartShipAnimation fires the click trigger once and ignores further
 * calls until FinishShipAnimation clears _isClicked. SendToNextIsland brings the ship in from 2048
 * units to the left in two tweens: a fast run to 512 units short of the target, then SlowDown
 * easing the rest. SendToNowhere sails it 2048 units to the right.
 */
using Assets.game.Components;
using Assets.game.modelsView.characters;
using UnityEngine;

namespace Assets.game.views.Widgets
{
    public class TotemShipController : MonoBehaviour
    {
        public ParticleSystem[] spawners;

        public SpriteRenderer SailSpriteRenderer;

        public GameObject AvatarPlacer;
        public Sprite BlackSail;
        public Sprite WhiteSail;

        private float _floatTime;

        private Vector3 _finalPosition;

        private Assets.game.stateManager.StateManager _stateManager;
        private bool _isClicked;

        private void Awake()
        {
            // Base travel time in seconds. SendToNextIsland spends 70% of it (2.52 s) on the fast
            // leg and SlowDown spends 30% (1.08 s); SendToNowhere takes double (7.2 s).
            _floatTime = 3.6f;
            SailSpriteRenderer.sprite = WhiteSail;
        }

        public void Init(Assets.game.stateManager.StateManager stateManager)
        {
            _stateManager = stateManager;
            var renderers = GetComponentsInChildren<Renderer>();
            foreach (var renderer in renderers)
            {
                // Adds 20 to the sorting order of every renderer found by GetComponentsInChildren,
                // which includes this object's own renderers, so calling Init twice raises them by
                // 40.
                renderer.sortingOrder += 20;
            }
        }

        public void SoundScrape()
        {
            var screen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            // The scrape plays only while the current screen is a UiMainScreenView whose
            // StartedSound is set; on any other screen it stays silent.
            if (screen != null && screen.StartedSound)
            {
                _stateManager.SoundManager.PlayFxSound("boat_scrape", ChannelType.Center);
            }
        }

        public void SpawnTotems()
        {
            // The totem spawner component is optional; without it only the particle systems play.
            FailAnimTotemSpawner totemSpawner = gameObject.GetComponent<FailAnimTotemSpawner>();
            if (totemSpawner != null)
            {
                totemSpawner.SpawnElements(_stateManager);
            }
            foreach (var spawner in spawners)
            {
                spawner.Play();
            }
        }

        public void StartShipAnimation()
        {
            if (_isClicked)
            {
                return;
            }
            _isClicked = true;
            Animator anim = gameObject.GetComponent<Animator>();
            // Both pending triggers are cleared first so that only Click is queued on the
            // animator.
            anim.ResetTrigger("Default");
            anim.ResetTrigger("Click");
            anim.SetTrigger("Click");
        }

        public void FinishShipAnimation()
        {
            // Re-enables StartShipAnimation.
            _isClicked = false;
        }

        public void StartAttackAnimation()
        {
            var anim = gameObject.GetComponent<Animator>();
            // Plays the state directly, bypassing the triggers and the _isClicked guard.
            anim.Play("Attack");
        }

        public void PlayShipSoundClick()
        {
            _stateManager.SoundManager.PlayFxSound("boat_click", ChannelType.Center);
        }

        public void PlayAttackShipSoundClick()
        {
            _stateManager.SoundManager.PlayFxSound("ship_attack", ChannelType.Center);
        }

        public void SendToNextIsland(Vector3 initialPosition)
        {
            var pos = initialPosition;
            // The target is the ship's current local position, while the start point copies
            // initialPosition's y and z. Example: current x 300, initialPosition x 300, so the
            // ship jumps to x -1748, tweens to -212 over 2.52 s, then SlowDown eases it to 300.
            _finalPosition = transform.localPosition;
            pos.x -= 2048;
            transform.localPosition = pos;
            _finalPosition.x -= 512;
            var tp = TweenPosition.Begin(gameObject, _floatTime * 0.7f, _finalPosition);
            // The field is restored to the real target because SlowDown reads it only when the
            // first tween finishes.
            _finalPosition.x += 512;
            EventDelegate.Add(tp.onFinished, SlowDown);
            _stateManager.SoundManager.PlayFxSound("boat_move", ChannelType.Center);
        }

        public void SendToNowhere()
        {
            var anim = gameObject.GetComponent<Animator>();
            anim.ResetTrigger("Default");
            anim.ResetTrigger("Click");
            anim.ResetTrigger("SailAway");
            anim.SetTrigger("SailAway");
            _finalPosition = transform.localPosition;
            // No finish callback is added, so the ship stays 2048 units to the right once the 7.2
            // s ease-in-out ends.
            _finalPosition.x += 2048;
            var tp = TweenPosition.Begin(gameObject, _floatTime * 2f, _finalPosition);
            tp.method = UITweener.Method.EaseInOut;
            _stateManager.SoundManager.PlayFxSound("boat_move", ChannelType.Center);
        }

        public void SlowDown()
        {
            // Uses whatever _finalPosition holds at the moment it is called.
            TweenPosition.Begin(gameObject, _floatTime * 0.3f, _finalPosition);
        }

        public void SetBlackSail()
        {
            SailSpriteRenderer.sprite = BlackSail;
        }

        public void DoDestroy()
        {
        }
    }
}
