/*
 * Draws a horizontal progress bar as a three-column quad mesh: the outer columns keep a fixed
 * width and the middle column stretches, so the sprite's end pieces are not distorted. Init builds
 * the full-width mesh from the reference widget's size and the sprite's UV rect, then adds the
 * renderer and filter. SetFillAmount moves the right-hand vertices to the fill position and
 * adjusts their UVs. It reads state set only by Init, so Init must run first.
 */
namespace Assets.preloader
{
    using Assets.game.Components;
    using UnityEngine;

    public class ProgressBarLoader : MonoBehaviour
    {
        /// <summary>
        /// Width in local mesh units of each end column. SetFillAmount treats a fill below
        /// EdgeSize/width as inside the left column and a fill above (width - EdgeSize)/width as
        /// inside the right one.
        /// </summary>
        public float EdgeSize = 30f;
        public UIWidget ReferenceWidget;
        public Sprite ProgressSprite;
        public Material ProgressMaterial;
        /// <summary>
        /// Fractions of the sprite width, in UV space, where the left end piece ends and the right
        /// end piece begins; they pair with the vertices EdgeSize in from each side.
        /// </summary>
        public float LeftBorder;
        public float RightBorder;
        private Mesh _mesh;
        private MeshFilter _meshFilter;
        private float _pixelSizeXHalf;
        private float _pixelSizeYHalf;
        private float _pixelSizeX;
        private float curAmount;
        /// <summary>
        /// Sprite rect in normalized texture units; a 128-pixel-wide rect at x 256 in a 1024-pixel
        /// texture gives _spriteXmin 0.25 and _spriteWidth 0.125.
        /// </summary>
        private float _spriteXmin;
        private float _spriteYMin;
        private float _spriteWidth;
        private float _spriteHeight;

        public void Init()
        {
            this._mesh = new Mesh();
            this._pixelSizeX = (float) this.ReferenceWidget.width;
            this._pixelSizeXHalf = this._pixelSizeX / 2f;
            this._pixelSizeYHalf = this.ReferenceWidget.height / 2;
            this._spriteXmin = ((float) this.ProgressSprite.textureRect.xMin) / ((float) this.ProgressSprite.texture.width);
            this._spriteYMin = ((float) this.ProgressSprite.textureRect.yMin) / ((float) this.ProgressSprite.texture.height);
            this._spriteWidth = ((float) this.ProgressSprite.textureRect.width) / ((float) this.ProgressSprite.texture.width);
            this._spriteHeight = ((float) this.ProgressSprite.textureRect.height) / ((float) this.ProgressSprite.texture.height);
            this._mesh.name = "ProgressBarMesh";
            // Centered on the origin; vertices 0-3 are the bottom row and 4-7 the top, each at x =
            // left, left + EdgeSize, right - EdgeSize, right.
            this._mesh.vertices = new Vector3[] { new Vector3(-this._pixelSizeXHalf, -this._pixelSizeYHalf, 0f), new Vector3(-this._pixelSizeXHalf + this.EdgeSize, -this._pixelSizeYHalf, 0f), new Vector3(this._pixelSizeXHalf - this.EdgeSize, -this._pixelSizeYHalf, 0f), new Vector3(this._pixelSizeXHalf, -this._pixelSizeYHalf, 0f), new Vector3(-this._pixelSizeXHalf, this._pixelSizeYHalf, 0f), new Vector3(-this._pixelSizeXHalf + this.EdgeSize, this._pixelSizeYHalf, 0f), new Vector3(this._pixelSizeXHalf - this.EdgeSize, this._pixelSizeYHalf, 0f), new Vector3(this._pixelSizeXHalf, this._pixelSizeYHalf, 0f) };
            // Each u matches its vertex column; the bottom row takes the sprite rect's upper v and
            // the top row its lower v.
            this._mesh.uv = new Vector2[] { new Vector2(this._spriteXmin, this._spriteYMin + this._spriteHeight), new Vector2(this._spriteXmin + (this._spriteWidth * this.LeftBorder), this._spriteYMin + this._spriteHeight), new Vector2(this._spriteXmin + (this._spriteWidth * this.RightBorder), this._spriteYMin + this._spriteHeight), new Vector2(this._spriteXmin + this._spriteWidth, this._spriteYMin + this._spriteHeight), new Vector2(this._spriteXmin, this._spriteYMin), new Vector2(this._spriteXmin + (this._spriteWidth * this.LeftBorder), this._spriteYMin), new Vector2(this._spriteXmin + (this._spriteWidth * this.RightBorder), this._spriteYMin), new Vector2(this._spriteXmin + this._spriteWidth, this._spriteYMin) };
            // One quad per column, as two triangles each: (0,1,5,4), (1,2,6,5), (2,3,7,6).
            this._mesh.triangles = new int[] { 0, 1, 5, 0, 5, 4, 1, 2, 6, 1, 6, 5, 2, 3, 7, 2, 7, 6 };
            this._mesh.RecalculateNormals();
            MeshRenderer renderer = base.gameObject.AddComponent<MeshRenderer>();
            renderer.receiveShadows = false;
            renderer.castShadows = false;
            this._meshFilter = base.gameObject.AddComponent<MeshFilter>();
            this._meshFilter.mesh = this._mesh;
            renderer.material = this.ProgressMaterial;
            // Requires a ParticleSystemLayer on the same GameObject, or this call throws.
            base.GetComponent<ParticleSystemLayer>().Init();
            renderer.material.mainTexture = this.ProgressSprite.texture;
        }

        /// <summary>
        /// Input is clamped to 0..1. The method picks one of three cases by where the fill edge
        /// falls: in the left column, the middle or the right column. Unused vertices collapse onto
        /// the fill edge, which gives their quads zero width.
        /// </summary>
        public void SetFillAmount(float fillAmount)
        {
            fillAmount = !(fillAmount > 1f) ? fillAmount : 1f;
            fillAmount = !(fillAmount < 0f) ? fillAmount : 0f;
            // Local x of the fill edge; with width 300 and fill 0.5 this is 150 - 150 = 0.
            float fillX = (this._pixelSizeX * fillAmount) - this._pixelSizeXHalf;
            if (fillAmount <= (this.EdgeSize / this._pixelSizeX))
            {
                // Vertices 1-3 and 5-7 all sit at fillX, so only the left quad has area.
                this._mesh.vertices = new Vector3[] { new Vector3(-this._pixelSizeXHalf, -this._pixelSizeYHalf, 0f), new Vector3(fillX, -this._pixelSizeYHalf, 0f), new Vector3(fillX, -this._pixelSizeYHalf, 0f), new Vector3(fillX, -this._pixelSizeYHalf, 0f), new Vector3(-this._pixelSizeXHalf, this._pixelSizeYHalf, 0f), new Vector3(fillX, this._pixelSizeYHalf, 0f), new Vector3(fillX, this._pixelSizeYHalf, 0f), new Vector3(fillX, this._pixelSizeYHalf, 0f) };
                // The left end piece is cropped, not squeezed. With width 300, EdgeSize 30 and
                // fill 0.05, fillX is -135 and edgeFraction is 15/30 = 0.5, so u reaches half of
                // LeftBorder.
                float edgeFraction = ((fillAmount * this._pixelSizeX) / this.EdgeSize);
                this._mesh.uv = new Vector2[] { new Vector2(this._spriteXmin, this._spriteYMin + this._spriteHeight), new Vector2(this._spriteXmin + ((edgeFraction * this._spriteWidth) * this.LeftBorder), this._spriteYMin + this._spriteHeight), new Vector2(this._spriteXmin + (this._spriteWidth * this.RightBorder), this._spriteYMin + this._spriteHeight), new Vector2(this._spriteXmin + this._spriteWidth, this._spriteYMin + this._spriteHeight), new Vector2(this._spriteXmin, this._spriteYMin), new Vector2(this._spriteXmin + ((edgeFraction * this._spriteWidth) * this.LeftBorder), this._spriteYMin), new Vector2(this._spriteXmin + (this._spriteWidth * this.RightBorder), this._spriteYMin), new Vector2(this._spriteXmin + this._spriteWidth, this._spriteYMin) };
            }
            else if ((fillAmount > (this.EdgeSize / this._pixelSizeX)) && (fillAmount <= ((this._pixelSizeX - this.EdgeSize) / this._pixelSizeX)))
            {
                // The left column is full and the right column collapses onto fillX. UVs are those
                // from Init, so the middle texture squeezes to fit the shorter middle quad.
                this._mesh.vertices = new Vector3[] { new Vector3(-this._pixelSizeXHalf, -this._pixelSizeYHalf, 0f), new Vector3(-this._pixelSizeXHalf + this.EdgeSize, -this._pixelSizeYHalf, 0f), new Vector3(fillX, -this._pixelSizeYHalf, 0f), new Vector3(fillX, -this._pixelSizeYHalf, 0f), new Vector3(-this._pixelSizeXHalf, this._pixelSizeYHalf, 0f), new Vector3(-this._pixelSizeXHalf + this.EdgeSize, this._pixelSizeYHalf, 0f), new Vector3(fillX, this._pixelSizeYHalf, 0f), new Vector3(fillX, this._pixelSizeYHalf, 0f) };
                this._mesh.uv = new Vector2[] { new Vector2(this._spriteXmin, this._spriteYMin + this._spriteHeight), new Vector2(this._spriteXmin + (this._spriteWidth * this.LeftBorder), this._spriteYMin + this._spriteHeight), new Vector2(this._spriteXmin + (this._spriteWidth * this.RightBorder), this._spriteYMin + this._spriteHeight), new Vector2(this._spriteXmin + this._spriteWidth, this._spriteYMin + this._spriteHeight), new Vector2(this._spriteXmin, this._spriteYMin), new Vector2(this._spriteXmin + (this._spriteWidth * this.LeftBorder), this._spriteYMin), new Vector2(this._spriteXmin + (this._spriteWidth * this.RightBorder), this._spriteYMin), new Vector2(this._spriteXmin + this._spriteWidth, this._spriteYMin) };
            }
            else
            {
                // The left and middle columns are full; only vertices 3 and 7 move to fillX.
                this._mesh.vertices = new Vector3[] { new Vector3(-this._pixelSizeXHalf, -this._pixelSizeYHalf, 0f), new Vector3(-this._pixelSizeXHalf + this.EdgeSize, -this._pixelSizeYHalf, 0f), new Vector3(this._pixelSizeXHalf - this.EdgeSize, -this._pixelSizeYHalf, 0f), new Vector3(fillX, -this._pixelSizeYHalf, 0f), new Vector3(-this._pixelSizeXHalf, this._pixelSizeYHalf, 0f), new Vector3(-this._pixelSizeXHalf + this.EdgeSize, this._pixelSizeYHalf, 0f), new Vector3(this._pixelSizeXHalf - this.EdgeSize, this._pixelSizeYHalf, 0f), new Vector3(fillX, this._pixelSizeYHalf, 0f) };
                float rightEdgeStart = (this._pixelSizeX - this.EdgeSize) / this._pixelSizeX;
                float rightEdgeRange = 1f - rightEdgeStart;
                float rightEdgeFill = fillAmount - rightEdgeStart;
                // Shows how far the edge has entered the right column, from 0 at its start to 1 at
                // the bar's end. With width 300, EdgeSize 30 and fill 0.95, this is (0.95 - 0.9) /
                // 0.1 = 0.5, so fillX is 135 and rightUvX lies halfway between the RightBorder u
                // and the sprite's right edge.
                float rightEdgeProgress = rightEdgeFill / rightEdgeRange;
                float rightUvX = Mathf.Lerp(this._spriteXmin + (this._spriteWidth * this.RightBorder), this._spriteXmin + this._spriteWidth, rightEdgeProgress);
                this._mesh.uv = new Vector2[] { new Vector2(this._spriteXmin, this._spriteYMin + this._spriteHeight), new Vector2(this._spriteXmin + (this._spriteWidth * this.LeftBorder), this._spriteYMin + this._spriteHeight), new Vector2(this._spriteXmin + (this._spriteWidth * this.RightBorder), this._spriteYMin + this._spriteHeight), new Vector2(rightUvX, this._spriteYMin + this._spriteHeight), new Vector2(this._spriteXmin, this._spriteYMin), new Vector2(this._spriteXmin + (this._spriteWidth * this.LeftBorder), this._spriteYMin), new Vector2(this._spriteXmin + (this._spriteWidth * this.RightBorder), this._spriteYMin), new Vector2(rightUvX, this._spriteYMin) };
            }
        }
    }
}
