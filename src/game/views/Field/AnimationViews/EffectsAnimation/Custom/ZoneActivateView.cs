/*
 * Lays out a rectangular frame around a zone of width × height cells. It scales the centre and the
 * edge pieces, places four corners and four edges at the half-extents, and moves every child
 * renderer to the "Cells" layer with its original sorting order raised by 1000.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Assets.game.views.Field.AnimationViews.EffectsAnimation.Custom
{
    public class ZoneActivateView : MonoBehaviour
    {
        public Transform Center;
        public Transform CornerLeftUp;
        public Transform CornerLeftDown;
        public Transform CornerRightDown;
        public Transform CornerRightUp;

        public Transform Up;
        public Transform Down;
        public Transform Right;
        public Transform Left;

        int _width = 1;
        int _height = 1;
        float _cellSize = 140;

        /// <summary>
        /// Holds each renderer's original sortingOrder from Init, so SetSortingOrder adds to those
        /// originals instead of to earlier offsets; it is empty before Init, so the setters do
        /// nothing then.
        /// </summary>
        private Dictionary<Renderer,int> _renderers = new Dictionary<Renderer, int>();

        public void Init(int width, int height, float cellSize)
        {
            // true includes inactive children, so hidden pieces also get the layer and order.
            var rendererses = GetComponentsInChildren<Renderer>(true);
            foreach (var r in rendererses)
            {
                _renderers[r] = r.sortingOrder;
            }
            _width = width;
            _height = height;
            _cellSize = cellSize;

            // Example: a cellSize of 140, width 3 and height 2 give xScale (280−40)/100 = 2.4 from
            // the height and yScale (420−40)/100 = 3.8 from the width.
            var xScale = (_cellSize * height - 40) / 100f;
            var yScale = (_cellSize * width - 40) / 100f;
            // This is half the distance between the first and last cell centres; the same example
            // gives yDiff 70 and xDiff 140.
            var yDiff = (_height - 1) * _cellSize / 2;
            var xDiff = (_width - 1) * _cellSize / 2;

            // The width-based yScale goes on the x axis and the height-based xScale on the y axis,
            // matching the Up/Down and Left/Right edges below.
            Center.localScale = new Vector3(yScale, xScale, 1);

            CornerLeftUp.localPosition = new Vector3(-xDiff, yDiff, 0);
            CornerLeftDown.localPosition = new Vector3(-xDiff, -yDiff, 0);
            CornerRightDown.localPosition = new Vector3(xDiff, -yDiff, 0);
            CornerRightUp.localPosition = new Vector3(xDiff, yDiff, 0);

            Up.localPosition = new Vector3(0, yDiff, 0);
            Up.localScale = new Vector3(yScale, 1, 1);
            Down.localPosition = new Vector3(0, -yDiff, 0);
            Down.localScale = new Vector3(yScale, 1, 1);
            Right.localPosition = new Vector3(xDiff, 0, 0);
            Right.localScale = new Vector3(xScale, 1, 1);
            Left.localPosition = new Vector3(-xDiff, 0, 0);
            Left.localScale = new Vector3(xScale, 1, 1);

            // The layer is set before the order; the order uses the stored originals plus 1000.
            SetSortingLayer("Cells");
            SetSortingOrder(1000);
        }

        public void SetSortingOrder(int order)
        {
            foreach (var r in _renderers)
            {
                r.Key.sortingOrder = r.Value + order;
            }
        }
        public void SetSortingLayer(string layer)
        {
            foreach (var r in _renderers)
            {
                r.Key.sortingLayerName = layer;
            }
        }
    }
}
