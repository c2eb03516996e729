using UnityEngine;

namespace Assets.game.Components
{
    /// <summary>
    /// Carries the sorting layer and order for the renderer on the same object, so particle
    /// systems sort among sprites; UpdateSortingOrder applies the values.
    /// </summary>
    public class ParticleSystemLayer : MonoBehaviour
    {
        public string sortingLayerName = "Default";
        public int sortingOrder;

        private Renderer _renderer;

        public void Init()
        {
            _renderer = GetComponent<Renderer>();
            UpdateSortingOrder();
        }

        public void UpdateSortingOrder()
        {
            if (_renderer == null)
            {
                _renderer = GetComponent<Renderer>();
            }
            if (_renderer == null)
            {
                return;
            }
            _renderer.sortingLayerName = sortingLayerName;
            _renderer.sortingOrder = sortingOrder;
        }
    }
}
