/*
 * In edit mode, fills a UIGrid with sprite tiles, enough to cover Width by Height. Existing tiles
 * are reused, extra ones are destroyed, and the rest are laid out in rows of the computed column
 * count. The tile list is serialized, so it survives editor reloads; RemoveTiles destroys every
 * tile in it.
 */
namespace Assets.game.Components.EditorBackgroundLevels
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    [RequireComponent(typeof(UIGrid))]
    [ExecuteInEditMode]
    public class EditorBackgroundLevel : MonoBehaviour
    {
        public int Width;
        public int Height;
        public Sprite Tile;

        [HideInInspector]
        [SerializeField]
        private List<GameObject> _tiles;

        public void CreateTiles()
        {
            if (_tiles == null)
            {
                _tiles = new List<GameObject>();
            }

            var grid = GetComponent<UIGrid>() ?? gameObject.AddComponent<UIGrid>();

            // The division is rounded up so partial cells still get a tile. For example, Width 500
            // with cellWidth 128 gives 4 columns.
            var colCount = (int)Math.Ceiling(Width / grid.cellWidth);
            var rowCount = (int)Math.Ceiling(Height / grid.cellHeight);

            var tilesCount = rowCount * colCount;

            // Only the shortfall is created. Existing tiles keep their current sprite even if Tile
            // has changed, and surplus tiles are removed from the front of the list.
            if (tilesCount > _tiles.Count)
            {
                tilesCount -= _tiles.Count;
            }
            else
            {
                var removeTilesCount = _tiles.Count - tilesCount;

                for (int i = 0; i < removeTilesCount; i++)
                {
                    NGUITools.Destroy(_tiles[i]);
                }

                _tiles.RemoveRange(0, removeTilesCount);
                tilesCount = 0;
            }

            for (int i = 0; i < tilesCount; i++)
            {
                var tile = NGUITools.AddChild(gameObject);
                var renderer = tile.AddComponent<SpriteRenderer>();
                renderer.sprite = Tile;
                _tiles.Add(tile);
            }

            // Wrapping at colCount makes Reposition lay the tiles out as rowCount rows.
            grid.maxPerLine = colCount;

            grid.Reposition();
        }

        public void RemoveTiles()
        {
            if (_tiles == null)
            {
                return;
            }

            foreach (var tile in _tiles)
            {
                NGUITools.Destroy(tile);
            }

            _tiles.Clear();
        }
    }
}
