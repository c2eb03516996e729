/*
 * Prepares a comic frame by offsetting the sorting order of its child sprites and giving the
 * non-excluded ones a cutting material. It also adds a border sized to a reference sprite.
 * UpdateShaderParams turns the reference sprite's bounds into left, right, bottom and top cut
 * values for that material. It reruns on every orientation change until the object is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.game.views.Comix
{
    public class ComixFrameController : MonoBehaviour
    {
        public GameObject FrameBorderPrefab;
        public List<SpriteRenderer> ExludeSprites;

        public Material SpriteCutMaterial;
        public SpriteRenderer CutReference;

        public TextMesh DescriptionLabel;

        /// <summary>
        /// Holds the left, right, bottom and top cut edges, in x, y, z, w order.
        /// </summary>
        private Vector4 CutValues;
        private float _scaleModifier;


        private Camera _camera;

        private stateManager.StateManager _stateManager;

        private List<SpriteRenderer> _frameSprites;
        private bool _initialized;

        public void Init(stateManager.StateManager stateManager, int sortingOrder, float scaleModifier = 1.0f)
        {
            _scaleModifier = scaleModifier;
            _stateManager = stateManager;
            _camera = _stateManager.Display.UIMainCamera;

            _frameSprites = new List<SpriteRenderer>();

            // Collected before the border is instantiated, so the border sprites never get the cut
            // material. Excluded sprites still get the sorting offset.
            var transforms = GetComponentsInChildren<SpriteRenderer>();

            foreach (var spr in transforms)
            {
                spr.sortingOrder += sortingOrder;
                if (ExludeSprites.Count == 0 || !ExludeSprites.Contains(spr))
                {
                    _frameSprites.Add(spr);
                }
            }

            foreach (var spriteRenderer in _frameSprites)
            {
                spriteRenderer.material = SpriteCutMaterial;
            }

            var border =
                (ComixFrameBorder)
                    Instantiate(FrameBorderPrefab).GetComponent<ComixFrameBorder>();


            border.gameObject.transform.parent = this.transform;
            border.gameObject.transform.localScale = Vector3.one;
            border.gameObject.transform.localPosition = Vector3.zero;


            // The border's own sprites get the same sorting offset as the frame's.
            var spritesBorder = border.GetComponentsInChildren<SpriteRenderer>();
            foreach (var spr in spritesBorder)
            {
                spr.sortingOrder += sortingOrder;
            }


            // The border matches the reference sprite's pixel rect minus 2 on each axis, divided
            // by the scale modifier. For example, a 402×302 rect with modifier 2 gives a 200×150
            // border.
            border.UpdateBorder(
            (CutReference.sprite.rect.width - 2)/_scaleModifier,
            (CutReference.sprite.rect.height - 2) / _scaleModifier);

            UpdateShaderParams();
            ScreenInfo.OnOrientationChange += UpdateShaderParams;
            _initialized = true;
        }

        private void UpdateShaderParams()
        {
            int uiManualHeight = UIRoot.list[0].manualHeight;

            // The x edges are divided by the UI camera's aspect. On y only the camera offset is
            // scaled, by 2 / manualHeight, so a camera at y 100 with manualHeight 800 shifts both
            // y edges down by 0.25.
            CutValues = new Vector4(
                (CutReference.bounds.center.x - CutReference.bounds.extents.x) / UICamera.mainCamera.aspect,
                (CutReference.bounds.center.x + CutReference.bounds.extents.x) / UICamera.mainCamera.aspect,
                (CutReference.bounds.center.y - CutReference.bounds.extents.y) - (_camera.transform.localPosition.y * 2.0f) / uiManualHeight,
                (CutReference.bounds.center.y + CutReference.bounds.extents.y) - (_camera.transform.localPosition.y * 2.0f) / uiManualHeight
            );

            foreach (var spriteRenderer in _frameSprites)
            {
                spriteRenderer.material.SetFloat("_LeftSide", CutValues.x);
                spriteRenderer.material.SetFloat("_RightSide", CutValues.y);
                spriteRenderer.material.SetFloat("_BottomSide", CutValues.z);
                spriteRenderer.material.SetFloat("_TopSide", CutValues.w);
            }
        }

        /// <summary>
        /// Unsubscribes so that orientation changes stop reaching a destroyed frame.
        /// </summary>
        void OnDestroy()
        {
            ScreenInfo.OnOrientationChange -= UpdateShaderParams;
        }
    }
}
