/*
 * Garbage item that, on its first click while CanActivate is set, plays a removal sound, fires the
 * Animator's "Destroy" trigger, stops child particle emission, and asks the builder view to
 * refresh its garbage. Init must run first so that the handler, state manager and builder view are
 * set. Remove destroys the object.
 */
using Assets.game.Components;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Builder
{
    public class UiGarbageView : MonoBehaviour
    {
        public bool  CanActivate = false;
        private StateManager _stateManager;
        private UiBuilderView _builderView;

        public bool Activated { get; private set; }

        public void Init(StateManager stateManager, UiBuilderView builderView, int spriteOffset)
        {
            _stateManager = stateManager;
            _builderView = builderView;

            // Only active renderers are collected, and the offset is added to their current order,
            // so each Init call shifts them again.
            Renderer[] renderers = GetComponentsInChildren<Renderer>();

            foreach (Renderer renderer in renderers)
            {
                renderer.sortingOrder += spriteOffset;
            }
            // The += adds the handler again on every Init call.
            UIEventListener.Get(gameObject).onClickCustom += OnGarbageClick;
        }

        private void OnGarbageClick(GameObject go)
        {
            // Activated makes the effects run at most once, and CanActivate must be set
            // beforehand.
            if (!Activated && CanActivate)
            {
                Activated = true;
                _stateManager.SoundManager.PlayFxSound("destroyed_building_remove", ChannelType.Center, LoopType.None, -1, 1);

                GetComponent<Animator>().SetTrigger("Destroy");

                var effects = GetComponentsInChildren<ParticleSystem>(true);
                foreach (var effect in effects)
                {
                    effect.enableEmission = false;
                }

                _builderView.RefreshGarbage();
            }
        }

        public void Remove()
        {
            Destroy(gameObject);
        }
    }
}
