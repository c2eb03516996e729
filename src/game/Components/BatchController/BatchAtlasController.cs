/*
 * Bakes several content sprites into one runtime texture atlas. CreateAtlas sorts the names by
 * width, largest first, and places an instance of each under the controller's camera at a slot
 * from a free-rectangle packer. It then renders the camera once into a square RenderTexture,
 * copies that into a Texture2D and wraps it in a BatchAtlas, which cuts one Sprite per placed
 * name. Init must run first to supply the StateManager and camera. Atlases are kept by id until
 * DestroyAtlases or OnDestroy frees their sprites and texture.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.game.stateManager;
using Assets.game.modelsView.content;
using System.Linq;

namespace Assets.game.Components.BatchController
{
    public class BatchAtlas
    {
        public Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();
        private Dictionary<string, Rect> _spritesRect;
        private Dictionary<string, Vector2> _pivots;

        public BatchAtlas(Texture2D texture, List<string> spriteNames, Dictionary<string, Rect> spritesRect, Dictionary<string, Vector2> pivots)
        {
            BatchTexture = texture;
            _spritesRect = spritesRect;
            _pivots = pivots;
            foreach (var name in spriteNames)
            {
                var rect = _spritesRect[name];
                var pivot = _pivots[name];
                // The pivot arrives in pixels, but Sprite.Create needs it normalized, so pivot
                // (32,16) in a 64x32 rect becomes (0.5,0.5).
                var p = new Vector3(pivot.x / rect.width, pivot.y / rect.height);
                // One pixel per unit, so each sprite's size in world units equals its pixel size.
                var newSprite = Sprite.Create(texture, rect, p, 1f, 1, SpriteMeshType.FullRect);
                _sprites[name] = newSprite;
            }
        }

        public Texture2D BatchTexture { get; private set; }

        public string Id { get; private set; }

        public Sprite GetSprite(string name)
        {
            return _sprites.ContainsKey(name) ? _sprites[name] : null;
        }

        /// <summary>
        /// Destroys every sprite before the texture they all share; the atlas cannot be used
        /// afterwards.
        /// </summary>
        public void DestroyBatch()
        {
            foreach (var sprite in _sprites)
                Object.Destroy(sprite.Value);

            _sprites.Clear();
            Object.Destroy(BatchTexture);
            BatchTexture = null;
        }
    }

    public class BatchAtlasController:MonoBehaviour
    {
        private readonly Dictionary<string, BatchAtlas> _atlases = new Dictionary<string, BatchAtlas>();
        /// <summary>
        /// Free rectangles still open in the atlas being built; CreateAtlas resets this list each
        /// time it starts.
        /// </summary>
        private readonly List<Rect> _emptyRect = new List<Rect>();
        private Camera _camera;
        private StateManager _stateManager;

        public void Init(StateManager stateManager)
        {
            _stateManager = stateManager;
            _camera = GetComponent<Camera>();
            // The camera stays disabled, so it renders only when CreateAtlas calls Render
            // directly.
            _camera.enabled = false;
        }

        /// <summary>
        /// Takes the first free rect in list order that fits and splits what is left into two
        /// parts: the strip above the placed size, with the same width, and the strip to its right,
        /// at full height. Placing 100x50 into (0,0,1024,1024) leaves (0,50,100,974) and
        /// (100,0,924,1024). A zero rect means nothing fit.
        /// </summary>
        private Rect GetRect(Vector2 size)
        {
            var emptyRect = new Rect();
            foreach (var rect in _emptyRect)
            {
                if (rect.height >= size.y && rect.width >= size.x)
                {
                    emptyRect = rect;
                    break;
                }
            }
            if (emptyRect.width == 0 || emptyRect.height == 0) return new Rect();
            if ( emptyRect.width != 0 && emptyRect.height != 0)
            {
                _emptyRect.Remove(emptyRect);
                var newEmptyRect = new Rect(0, size.y, size.x, emptyRect.height - size.y);
                newEmptyRect.x += emptyRect.x;
                newEmptyRect.y += emptyRect.y;
                var sideEmpty = new Rect(size.x, 0, emptyRect.width - size.x, emptyRect.height);
                if (newEmptyRect.width != 0 && newEmptyRect.height != 0)
                {
                    _emptyRect.Add(newEmptyRect);
                }
                sideEmpty.x += emptyRect.x;
                sideEmpty.y += emptyRect.y;

                if (sideEmpty.width != 0 && sideEmpty.height != 0)
                {
                    _emptyRect.Add(sideEmpty);
                }
            }
            return new Rect(emptyRect.x, emptyRect.y, size.x, size.y);
        }

        public void CreateAtlas(string id, List<string> names, int size = 1024)
        {
            var index = 0;
            _emptyRect.Clear();
            _emptyRect.Add(new Rect(0,0,size,size));
            var batchNode = new GameObject();
            batchNode.transform.parent = _camera.transform;
            // Shifts the origin by -512 on both axes, half the default size, so atlas coordinate
            // (0,0) sits 512 units left of and below the camera.
            batchNode.transform.localPosition = new Vector3(-512, -512);

            var layer = LayerMask.NameToLayer("Match3Texture");
            var spritesRect = new Dictionary<string, Rect>();
            var pivots = new Dictionary<string, Vector2>();

            var spriteNamesReadyToSort = new List<string>();
            var count = names.Count;
            // Selection sort by width: each pass picks the widest batchable name that remains and
            // removes it from the caller's list. Names that cannot batch, or have zero width, stay
            // in the list.
            for (var f = 0; f < count; f++)
            {
                var nameOfMaxSize = string.Empty;
                var areaOfMaxSize = 0.0f;

                foreach (var name in names)
                {
                    var contentView = _stateManager.Views.ContentsView[name];
                    if (!(areaOfMaxSize < contentView.Size.x) || !contentView.CanBatch) continue;
                    nameOfMaxSize = name;
                    areaOfMaxSize = contentView.Size.x;
                }

                if(nameOfMaxSize == string.Empty) continue;
                spriteNamesReadyToSort.Add(nameOfMaxSize);
                names.Remove(nameOfMaxSize);
            }

            foreach (var spriteName in spriteNamesReadyToSort)
            {
                var spriteRepo = _stateManager.Display.AddChild(batchNode,spriteName,false);
                spriteRepo.name = string.Format("gameobject_{0:D3}", index);
                NGUITools.SetLayer(spriteRepo,layer);
                var view = _stateManager.Views.ContentsView[spriteName];
                var rect = GetRect(view.Size);
                // A sprite that no free rect can hold is destroyed and put back into names, so the
                // caller's list ends up holding every name left out of the atlas.
                if (rect.width == 0)
                {
                    DestroyImmediate(spriteRepo);
                    names.Add(spriteName);
                    continue;
                }

                spritesRect[spriteName] = rect;
                pivots[spriteName] = view.Pivot;

                spriteRepo.transform.localPosition = GetPosition(rect, view.Pivot);
                index++;
            }

            // When nothing was placed, no texture is made and nothing is stored under id.
            if (spritesRect.Count == 0)
            {
                Destroy(batchNode);
                return;
            }

            _camera.enabled = true;
            var rt = new RenderTexture(size, size, 24);

            _camera.targetTexture = rt;
            _camera.Render();
            // ReadPixels copies from the active RenderTexture, so rt is made active just for the
            // copy; the texture is created with linear set to true.
            RenderTexture.active = rt;
            var t2D = new Texture2D(size, size, TextureFormat.ARGB32, false, true);
            t2D.ReadPixels(new Rect(0, 0, size, size), 0, 0);
            t2D.Apply();
            RenderTexture.active = null;
            _camera.targetTexture = null;
            _camera.enabled = false;
            DestroyImmediate(rt);
                    

            // Once the pixels are copied the source objects are no longer needed, so batchNode is
            // destroyed.
            _atlases[id] = new BatchAtlas(t2D, spritesRect.Keys.ToList(), spritesRect, pivots);
            Destroy(batchNode);
        }

        private Vector3 GetPosition(Rect rect, Vector2 pivot)
        {
            return new Vector3((rect.x + pivot.x), (rect.y + pivot.y), 0);
        }

        public Sprite GetSprite(string nameAtlas, string nameSprite)
        {
            return _atlases.ContainsKey(nameAtlas) ? _atlases[nameAtlas].GetSprite(nameSprite) : null;
        }

        public void DestroyAtlases(string nameAtlas)
        {
            if(!_atlases.ContainsKey(nameAtlas)) return;
            var atlas = _atlases[nameAtlas];
            atlas.DestroyBatch();
            _atlases.Remove(nameAtlas);
        }

        private void OnDestroy()
        {
            // The keys are copied first because DestroyAtlases removes entries from the dictionary
            // during the loop.
            var listAtlases = _atlases.Keys.ToList();
            foreach (var nameAtlas in listAtlases)
            {
                DestroyAtlases(nameAtlas);
            }
            _atlases.Clear();
        }
    }
}
