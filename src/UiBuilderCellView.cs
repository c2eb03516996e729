/*
 * Draws one square of the builder map grid: a checker background, an optional decal, edge sprites
 * on sides facing missing neighbours, a highlighter created on first use, and a child road tile.
 * Init must run first. It caches the map size, derives Col and Row from the row-major cell index,
 * draws any stored paint and creates the road child. Paint mode then previews a decal on hover,
 * restores it on hover-out and buys it on click, always through the model cell stored under the
 * index as a string. UpdateRoad and ChangeRoadState pass this cell's flags to the road view, and
 * DoDestroy drops the shared references.
 */
using System;
using Assets.AssetLib;
using Assets.framework.models.cells;
using Assets.game.modelsView.content;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Assets.game;
using Assets.game.match3.model;
using Assets.game.views.Builder;
using Assets.game.logger;
using Assets.framework.models.map;
using Assets.game.stateManager;

public class UiBuilderCellView : MonoBehaviour {
    public SpriteRenderer Background;
    public SpriteRenderer DecalSprite;

    public Sprite LightBackground;
    public Sprite DarkBackground;

    public List<Sprite> DecalSprites;

    public GameObject BuildingPlace;

    public SpriteRenderer EdgeTopSprite;
    public SpriteRenderer EdgeBottomSprite;
    public SpriteRenderer EdgeLeftSprite;
    public SpriteRenderer EdgeRightSprite;

    public Sprite EdgeBottomSingle;
    public Sprite EdgeBottomWithL;
    public Sprite EdgeBottomWithR;
    public Sprite EdgeBottomFull;
    public Sprite EdgeBottomGrass;

    /// <summary>
    /// Col and Row are set once in Init from CellIndex; with map width 5, index 12 gives Col 2 and
    /// Row 2.
    /// </summary>
    public int Col {get; private set;}

    public int Row {get; private set;}

    /// <summary>
    /// When false, InitNeighbors hides all edges, and OnHover and OnPaintCell do nothing;
    /// ActivateCell sets it back to true.
    /// </summary>
    public bool Active = true;

    private StateManager _stateManager;

    private UiBuilderView _builderView;

    private BuilderMap _builderMap;

    private string _sector;

    #region Public fields
    public int CellIndex;

    /// <summary>
    /// Indices of neighbour cells UpdateRoad may link a road to; a road neighbour not listed here
    /// gets no link.
    /// </summary>
    public List<int> NearRoad = new List<int>();

    public bool _canBuy = false;

    public bool IsBusy = false;

    public bool PaintMode = false;

    public bool IsRoad = false;

    public bool IsBuilding = false;
    public bool IsBuildingEmptyBackground = false;
    #endregion

    #region House and road
    /// <summary>
    /// Sprite of the decal chosen in SetPaintMode, shown green on hover and kept after a purchase;
    /// it keeps its previous value when a later SetPaintMode loads nothing.
    /// </summary>
    private Sprite _paintSprite = null;

    /// <summary>
    /// Decal to put back on hover-out; captured in SetPaintMode and replaced after a purchase in
    /// OnPaintCell.
    /// </summary>
    private Sprite _currentDecalSprite = null;

    /// <summary>
    /// Created from _highlighterPrefab on the first SetHighlighted(true) and only toggled
    /// afterwards.
    /// </summary>
    private GameObject _highlighterGo;

    private GameObject _highlighterPrefab;

    private string _paintId = string.Empty;

    /// <summary>
    /// Cached from builderMap.Size in Init; GetCell uses both as its bounds.
    /// </summary>
    private int builderMapWidth;

    private int builderMapHeight;

    private UiBuilderRoadView _road;
    #endregion

    /// <summary>
    /// Must run before any other member, because every other method reads the references and sizes
    /// cached here. InitNeighbors runs only after _builderMap is set, and the road child is created
    /// last with the map width so it can work out its own row.
    /// </summary>
    public void Init(StateManager stateManager, int cellIndex, BuilderMap builderMap, UiBuilderView builderView) {
        _stateManager = stateManager;
        _builderMap = builderMap;
        _builderView = builderView;
        
        builderMapWidth = builderMap.Size[0];
        builderMapHeight = builderMap.Size[1];

        Col = cellIndex % builderMapWidth;
        Row = (int) (cellIndex / builderMapWidth);

        CellIndex = cellIndex;

        // Set background color
        var sp = (((int) (cellIndex / builderMapWidth) % 2 == 0) && cellIndex % 2 == 0 || ((int) (cellIndex / builderMapWidth) % 2 != 0) && ((cellIndex) % 2 != 0));
        // sp holds when the row and the index are both even or both odd. With width 5, index 12 is
        // row 2 and even, so it gets the light sprite; index 13 is row 2 but odd, so it gets the
        // dark one.
        Background.sprite = sp ? LightBackground : DarkBackground;

        // Set decal sprite
        if (cellIndex < 8) {
            // Only cells with an index below 8 get a chance at a random decal; the paint block
            // below can still replace it.
            RandomizeDecalSprite();
        }
        
        InitNeighbors();

        // Paint sprites ---------------------------------------------
        string currentPaintId = _builderMap.Cells[CellIndex.ToString()].GetPaintId();

        // A stored paint id is drawn only if the decal view knows it; an empty or unknown id
        // leaves the decal as set above. The view entry names a content id, and that content's
        // sprite asset is loaded.
        if(currentPaintId != string.Empty && _builderView.BuilderMapView.CellDecalsView.Exist(currentPaintId)) {
            string decalSpriteId = _builderView.BuilderMapView.CellDecalsView[currentPaintId].DecalSprite;
            ContentView contentView = _stateManager.Views.ContentsView[decalSpriteId];
            Sprite sprite = AssetManager.LoadAsset(contentView.Sprite, contentView.Path, contentView.Extension, contentView.Source, typeof(Sprite), (obj) => { }, false) as Sprite;

            DecalSprite.sprite = sprite;
            DecalSprite.enabled = true;
        }

        // SetHighlighted instantiates this prefab when the cell is first highlighted.
        _highlighterPrefab = _stateManager.Display.LoadPrefab("zone_highlighter");

        // The road tile is a child of this cell; UpdateRoad and ChangeRoadState reach it through
        // _road.
        _road = _stateManager.Display.AddChild(gameObject, "road_tile").GetComponent<UiBuilderRoadView>();
        _road.Init(_stateManager, cellIndex, builderMap.Size[0]);
    }


    /// <summary>
    /// Sends IsBuilding and IsBuildingEmptyBackground to the road before SetRoadActive, since that
    /// call reads them to decide the door. For a road cell it then collects the directions whose
    /// neighbour is on the map, listed in NearRoad and itself a road, and the road view picks its
    /// sprite from them. Old devices skip all of this, so their road tile keeps its Init state.
    /// </summary>
    public void UpdateRoad() {
        if (ScreenInfo.IsOldDevice()) {
            return;
        }


        _road.IsBuilding = IsBuilding;
        _road.IsBuildingEmptyBackground = IsBuildingEmptyBackground;

        _road.SetRoadActive(IsRoad);

        if (!IsRoad) {
            return;
        }

        Dictionary<LinkDirection, int> _allPoint = new Dictionary<LinkDirection, int>();
        // Up is Row + 1 and Down is Row - 1. GetCell returns -1 for a neighbour off the map, and
        // the loop below skips it; for example, Col 0 gives -1 for Left.
        _allPoint[LinkDirection.Up] = GetCell(Col, Row + 1);
        _allPoint[LinkDirection.Down] = GetCell(Col, Row - 1);
        _allPoint[LinkDirection.Left] = GetCell(Col - 1, Row);
        _allPoint[LinkDirection.Right] = GetCell(Col + 1, Row);

        var links = new List<LinkDirection>();

        foreach (var point in _allPoint) {
            if (point.Value != -1 && NearRoad.Contains(point.Value) && _builderView.Cells[point.Value].IsRoad) {
                links.Add(point.Key);
            }
        }

        _road.UpdateView(links);
    }

    /// <summary>
    /// Returns the row-major index of (col, row), or -1 when either is outside the map; with width
    /// 5, (2, 3) maps to 17.
    /// </summary>
    public int GetCell(int col, int row) {
        if (col < 0 || col >= builderMapWidth || row < 0 || row >= builderMapHeight) {
            return -1;
        }

        return col + row * builderMapWidth;
    }

    /// <summary>
    /// Turning the highlight off before any highlighter exists does nothing.
    /// </summary>
    public void SetHighlighted(bool isHighlighted) {
        if (isHighlighted) {
            if (_highlighterGo == null) {
                _highlighterGo = NGUITools.AddChild(gameObject, _highlighterPrefab);  
            }
            else {
                _highlighterGo.SetActive(true);
            }
        } 
        else if (_highlighterGo != null) {
            _highlighterGo.SetActive(false);
        }
    }

    /// <summary>
    /// Reads the highlighter object directly, so SetHighlighted(true) must have run at least once.
    /// </summary>
    public bool IsHighlighted() {
        return _highlighterGo.activeSelf;
    }

    #region Handler
    /// <summary>
    /// Saves the decal on screen so OnHoverOut can put it back, and loads the paint sprite only
    /// when enabling with an id the decal view knows. Disabling runs OnHoverOut to clear any
    /// preview. The BoxCollider on the decal object is switched with the mode, so that object must
    /// carry one.
    /// </summary>
    public void SetPaintMode(bool enable, string paintId) {
        PaintMode = enable;

        _currentDecalSprite = DecalSprite.sprite;
        _paintId = paintId;

        if (enable && _paintId != string.Empty && _builderView.BuilderMapView.CellDecalsView.Exist(paintId)) {
            string decalSpriteId = _builderView.BuilderMapView.CellDecalsView[paintId].DecalSprite;
            ContentView contentView = _stateManager.Views.ContentsView[decalSpriteId];
            _paintSprite = AssetManager.LoadAsset(contentView.Sprite, contentView.Path, contentView.Extension, contentView.Source, typeof(Sprite), (obj) => { }, false) as Sprite;
        }

        if (!enable) {
            OnHoverOut();
        }
        
        DecalSprite.gameObject.GetComponent<BoxCollider>().enabled = enable;
    }

    /// <summary>
    /// Previews the paint by showing the decal tinted green with _paintSprite, even on a cell that
    /// had no decal.
    /// </summary>
    public void OnHover() {
        if (PaintMode && Active) {
            DecalSprite.enabled = true;

            DecalSprite.color = Color.green;
            DecalSprite.sprite = _paintSprite;
        }
    }

    /// <summary>
    /// The tint is reset only in paint mode. If the model cell has no paint, the decal is hidden,
    /// and this also hides a decal from RandomizeDecalSprite; otherwise the saved decal comes back.
    /// </summary>
    public void OnHoverOut() {
        if (PaintMode) {      
            DecalSprite.color = Color.white;
        }

        string currentPaintId = _builderMap.Cells[CellIndex.ToString()].GetPaintId();
        
        if (currentPaintId == string.Empty) {
            DecalSprite.enabled = false;
        }
        else {
            DecalSprite.sprite = _currentDecalSprite;
        }
    }

    /// <summary>
    /// Needs paint mode, an active cell and a known paint id. The decal is read from
    /// _builderView.BuilderMap rather than _builderMap. If Price.Check fails nothing changes; after
    /// Buy, the painted sprite also becomes the one OnHoverOut restores.
    /// </summary>
    public void OnPaintCell() {
        if(PaintMode && Active && _builderView.BuilderMapView.CellDecalsView.Exist(_paintId)) {
            CellDecal paintCell = _builderView.BuilderMap.CellDecals[_paintId];
            if(paintCell.Price.Check()) {
                paintCell.Buy(_builderMap.Cells[CellIndex.ToString()]);

                DecalSprite.color = Color.white;
                DecalSprite.sprite = _paintSprite;

                _currentDecalSprite = _paintSprite;
            }
        }
    }
    #endregion

    /// <summary>
    /// Shows an edge sprite on each side that faces the map border or a cell with no model entry,
    /// so the outline follows the set of model cells.
    /// </summary>
    public void InitNeighbors() {
        if(!Active) {
            EdgeTopSprite.enabled = false;
            EdgeBottomSprite.enabled = false;
            EdgeLeftSprite.enabled = false;
            EdgeRightSprite.enabled = false;
            return;
        }

        List<int> modelCellIndexes = new List<int>();
        // Model cells are keyed by index strings; the keys are parsed into ints for the Contains
        // checks below.
        foreach (KeyValuePair<string, Cell> cellPair in _builderMap.Cells) {
            int modelCellIndex = int.Parse(cellPair.Key);
            if(!modelCellIndexes.Contains(modelCellIndex)) {
                modelCellIndexes.Add(modelCellIndex);
            }
        }

        if(EdgeTopSprite == null || EdgeLeftSprite == null || EdgeRightSprite == null || EdgeBottomSprite == null) {
            GameLogger.LogWarning("One of the edge sprites of tile hasnt been assigned");
            return;
        }
        
        int curRow = (int) (CellIndex / _builderMap.Size[0]);
        int curCol = CellIndex - (curRow * _builderMap.Size[0]);

        // The top check looks at index - width, the previous row. With width 5, index 7 (row 1,
        // col 2) shows a top edge unless key 2 exists.
        EdgeTopSprite.enabled = curRow == 0 || (curRow != 0 && !modelCellIndexes.Contains(CellIndex - _builderMap.Size[0]));
        EdgeLeftSprite.enabled = curCol == 0 || (curCol != 0 && !modelCellIndexes.Contains(CellIndex - 1));
        EdgeRightSprite.enabled = curCol == _builderMap.Size[0] - 1 || (curCol != _builderMap.Size[0] - 1 && !modelCellIndexes.Contains(CellIndex + 1));
        EdgeBottomSprite.enabled = true;
        // hasLeft checks index + 1 and hasRight checks index - 1, and the bounds use Size[0];
        // these feed the WithR and WithL sprites in that pairing.
        bool hasLeft = (curCol < _builderMap.Size[0] - 1) && modelCellIndexes.Contains(CellIndex + 1);
        bool hasRight = (curCol > 0) && modelCellIndexes.Contains(CellIndex - 1);

        // Cells in the last row get the grass bottom; the others choose by their side neighbours.
        // For example, width 5, index 7 with keys 6 and 8 present gives EdgeBottomFull.
        if(curRow < _builderMap.Size[1] - 1) {
            if(hasLeft && hasRight) {
                EdgeBottomSprite.sprite = EdgeBottomFull;
            } else if(hasLeft && !hasRight) {
                EdgeBottomSprite.sprite = EdgeBottomWithR;
            } else if(!hasLeft && hasRight) {
                EdgeBottomSprite.sprite = EdgeBottomWithL;
            } else {
                EdgeBottomSprite.sprite = EdgeBottomSingle;
            }
        } else {
            EdgeBottomSprite.sprite = EdgeBottomGrass;
        }
    }

    /// <summary>
    /// Random.Range(0, 100) on ints returns 0 to 99, so about one call in five shows a decal picked
    /// uniformly from DecalSprites; otherwise the decal is hidden.
    /// </summary>
    private void RandomizeDecalSprite() {
        if (DecalSprite == null) {
            GameLogger.LogWarning("Tile decal sprite renderer not found");
            return;
        }

        if(UnityEngine.Random.Range(0, 100) < 20 && DecalSprites.Count > 0) {
            DecalSprite.enabled = true;
            DecalSprite.sprite = DecalSprites[UnityEngine.Random.Range(0, DecalSprites.Count)];
        } else {
            DecalSprite.enabled = false;
        }
    }

    #region Roadwork
    /// <summary>
    /// Active is set at once, but the edges are only recomputed after delay seconds, by the
    /// coroutine below.
    /// </summary>
    public void ActivateCell(float delay) {
        Active = true;
        StartCoroutine(ActivateWithDelay(delay));
    }

    private IEnumerator ActivateWithDelay(float delay) {
        yield return new WaitForSeconds(delay);
        InitNeighbors();
    }

    /// <summary>
    /// Shows or hides the road without recomputing links. Passing false also clears the road's
    /// IsBuilding, so only UpdateRoad sends the cell's flag back.
    /// </summary>
    public void ChangeRoadState(bool isActive) {
        if (ScreenInfo.IsOldDevice()) {
            return;
        }

        _road.IsBuilding = isActive && IsBuilding; 

        _road.SetRoadActive(isActive && IsRoad);
    }
    #endregion

    /// <summary>
    /// Stopping coroutines first keeps a pending ActivateWithDelay from running InitNeighbors after
    /// _builderMap is cleared. Only references are dropped here; no objects are destroyed.
    /// </summary>
    public void DoDestroy() {
        StopAllCoroutines();

        _stateManager = null;
        _builderView = null;

        _builderMap = null;

        _road = null;

        _highlighterPrefab = null;
        _paintSprite = null;
    }
}
