/*
 * Draws the road piece inside one builder cell and its extras: a lantern, bushes, one of four
 * signposts, and a door over building cells. The owning cell calls Init once, sets IsBuilding and
 * IsBuildingEmptyBackground, then calls SetRoadActive and UpdateView with the linked directions.
 * UpdateView picks a sprite function by link count, and that function also sets the extras from
 * the directions present. Tile and door appear and disappear through AnimateAlfa fades, and
 * SetRoadActive stops any running fade before starting new ones.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.game.stateManager;
using Assets.framework.models.map;
using Assets.game.models;
using Assets.framework.models.cells;
using Assets.game.views.Builder;
using Assets.game.match3.model;

public class UiBuilderRoadView : MonoBehaviour {
    private StateManager _stateManager;

    public bool IsActiveRoad { get; private set; }

    public bool IsBuilding;

    public bool IsBuildingEmptyBackground;

    public List<SpriteRenderer> Decors = new List<SpriteRenderer>();

    public SpriteRenderer RenderTile;

    public SpriteRenderer RenderDoor;
    
    public GameObject Bushes;
    public GameObject Lantern;
    public GameObject Signpost;
    public SpriteRenderer SignpostUpRight;
    public SpriteRenderer SignpostDownRight;
    public SpriteRenderer SignpostUpLeft;
    public SpriteRenderer SignpostDownLeft;

    public Sprite Cross;

    public Sprite ForkDown;
    public Sprite ForkUp;
    public Sprite ForkLeft;
    public Sprite ForkRight;

    public Sprite Horizontal;

    public Sprite TurnUpRight;
    public Sprite TurnUpLeft;
    public Sprite TurnDownRight;
    public Sprite TurnDownLeft;

    public Sprite Vertical;

    public Sprite Door;
    
    /// <summary>
    /// Sprite chooser keyed by link count 0 to 4, filled in Init; UpdateView indexes it with
    /// links.Count.
    /// </summary>
    private Dictionary<int, System.Func<Sprite>> _getSprite = new Dictionary<int, System.Func<Sprite>>();

    /// <summary>
    /// Directions from the last UpdateView call, read by the sprite choosers.
    /// </summary>
    private List<LinkDirection> _links = new List<LinkDirection>();

    /// <summary>
    /// Signpost renderers by id: 0 up-right, 1 down-right, 2 up-left, 3 down-left.
    /// </summary>
    private Dictionary<int, SpriteRenderer> _initialSignpost = new Dictionary<int, SpriteRenderer>();

    /// <summary>
    /// Hides all four signposts, then shows the one for id; -1 shows none, and an id outside 0 to 3
    /// has no entry.
    /// </summary>
    private void SetSignpost(int id) {
        foreach (var item in _initialSignpost)
        {
            item.Value.enabled = false;
        }

        if (id != -1) {
            this._initialSignpost[id].enabled = true;
        }
    }

    public void Init(StateManager stateManager, int cellId, int widthMap) {
        // Tile and door start hidden and fully transparent, so the first fade-in from
        // SetRoadActive begins at alpha 0.
        RenderTile.enabled = false;

        Color spriteColor = RenderTile.color;
        spriteColor.a = 0;
        RenderTile.color = spriteColor;

        RenderDoor.enabled = false;

        spriteColor = RenderDoor.color;
        spriteColor.a = 0;
        RenderDoor.color = spriteColor;

        _getSprite[0] = GetSpriteAt0Point;
        _getSprite[1] = GetSpriteAt1Point;
        _getSprite[2] = GetSpriteAt2Point;
        _getSprite[3] = GetSpriteAt3Point;
        _getSprite[4] = GetSpriteAt4Point;

        Lantern.SetActive(false);
        Bushes.SetActive(false);

        // Each row adds 200 to the decorations' sorting order, so rows with a larger index draw on
        // top; cellId 12 with width 5 is row 2 and adds 400.
        var curRow = cellId / widthMap;
        foreach (var decor in Decors)
        {
            decor.sortingOrder += curRow * 200; 
        }

        _initialSignpost[0] = SignpostUpRight;
        _initialSignpost[1] = SignpostDownRight;
        _initialSignpost[2] = SignpostUpLeft;
        _initialSignpost[3] = SignpostDownLeft;

        SetSignpost(-1);
    }

    

    /// <summary>
    /// With isPvp, fades take 4 seconds and also bring in the decorations, whose on/off state is
    /// otherwise left alone. Without it, lantern and bushes are hidden whenever the road is off or
    /// a building sits on it. Signposts are hidden in both cases. The door fades in only for a
    /// building without an empty background, and fades out otherwise.
    /// </summary>
    public void SetRoadActive(bool isActive, bool isPvp = false) {
        IsActiveRoad = isActive;

        if (!isActive || IsBuilding) {
            if (!isPvp) {
                Lantern.SetActive(false);
                Bushes.SetActive(false);
            }

            SetSignpost(-1);            
        }

        // Stops any fade still running so it cannot pull the alpha against the fades started
        // below.
        StopAllCoroutines();

        // Renderers are switched on before their fade-in; a fade-out in AnimateAlfa switches them
        // off.
        if (isActive) {
            RenderTile.enabled = isActive;
        }

        if (IsBuilding && !IsBuildingEmptyBackground) {
            RenderDoor.enabled = IsBuilding && !IsBuildingEmptyBackground;
        }

        if (isPvp) {
            StartCoroutine(AnimateAlfa(isActive, new List<SpriteRenderer> { RenderTile }, 4));
            if (isActive) {
                foreach (var decor in Decors)
                {
                    decor.enabled = true;
                }
            }
            StartCoroutine(AnimateAlfa(isActive, Decors, 4));

            StartCoroutine(AnimateAlfa(IsBuilding && !IsBuildingEmptyBackground, new List<SpriteRenderer> { RenderDoor }, 4));
        } else {
            StartCoroutine(AnimateAlfa(isActive, new List<SpriteRenderer> { RenderTile }, 0.5f));
            StartCoroutine(AnimateAlfa(IsBuilding && !IsBuildingEmptyBackground, new List<SpriteRenderer> { RenderDoor }, 0.5f));
        }
    }

    /// <summary>
    /// Moves each renderer's alpha by 1/time per second, clamped to 0..1, until the highest alpha
    /// reaches 1 or 0. For example, time 0.5 gives 2 per second, so at 60 frames per second each
    /// frame adds about 0.033 and a full fade takes about 30 frames. After a fade-out the renderers
    /// are disabled.
    /// </summary>
    IEnumerator AnimateAlfa(bool isUp, List<SpriteRenderer> renders, float time = 0.5f, float timeWait = 0){
        if (timeWait > 0) {
            yield return new WaitForSeconds(timeWait);
        }

        var dS = 1 / time;

        var rendersAlpha = new Dictionary<SpriteRenderer, float>();

        // The loop is driven by the largest alpha in the list; if it already sits at the target,
        // no frame runs.
        float alpha = 0;
        foreach (var item in renders)
        {
            rendersAlpha[item] = item.color.a;
            if (alpha < item.color.a) {
                alpha = item.color.a;
            }
        }
        
        while (isUp ? alpha < 1 : alpha > 0) {
            var dT = Time.deltaTime;
            alpha += (isUp ? dS : -dS) * dT;

            if (alpha < 0) {
                alpha = 0;
            }

            if (alpha > 1) {
                alpha = 1;
            }

            foreach (var item in renders)
            {
                rendersAlpha[item] += (isUp ? dS : -dS) * dT;

                if (rendersAlpha[item] < 0) {
                    rendersAlpha[item] = 0;
                }

                if (rendersAlpha[item] > 1) {
                    rendersAlpha[item] = 1;
                }
                var color = item.color;
                color.a = rendersAlpha[item];
                item.color = color;
            }

            yield return new WaitForEndOfFrame();
        }
        if (!isUp) {
            foreach (var item in rendersAlpha)
            {
                item.Key.enabled = false;
            }
        }
    }

    public void UpdateView(List<LinkDirection> links) {
        _links = links;

        if (IsActiveRoad) {
            // Needs 0 to 4 links, one per key in _getSprite. A null sprite, from 0 or 1 link,
            // hides the tile. When the road is inactive, only _links is stored.
            Sprite sprite = _getSprite[links.Count]();

            if (sprite != null) {
                RenderTile.sprite = sprite;
                RenderTile.enabled = true;
            } else
            {
                RenderTile.enabled = false;
            }
        }
    }


    #region Sprites calculation
    private Sprite GetSpriteAt3Point()
    {
        Lantern.SetActive(false);
        Bushes.SetActive(false);
        SetSignpost(-1);

        // The missing direction picks the fork: no Down gives ForkDown, no Up gives ForkUp, no
        // Left gives ForkRight, and no Right gives ForkLeft.
        if (!_links.Contains(LinkDirection.Down))
        {
            return ForkDown;
        }
        else if(!_links.Contains(LinkDirection.Up))
        {
            return ForkUp;
        } 
        else if (!_links.Contains(LinkDirection.Left))
        {
            return ForkRight;
        }
        else if (!_links.Contains(LinkDirection.Right))
        {
            return ForkLeft;
        }

        return null;
    }

    private Sprite GetSpriteAt4Point()
    {
        // A crossing shows the lantern unless a building is on the cell.
        Lantern.SetActive(true);
        Bushes.SetActive(false);
        SetSignpost(-1);

        if (IsBuilding) {
            Lantern.SetActive(false);
            Bushes.SetActive(false);
        }

        return Cross;
    }

    /// <summary>
    /// A single link gets no sprite, so UpdateView hides the tile, and all extras are cleared.
    /// </summary>
    private Sprite GetSpriteAt1Point()
    {
        Lantern.SetActive(false);
        Bushes.SetActive(false);
        SetSignpost(-1);
        return null;
    }

    /// <summary>
    /// No links gives the same result as one link: no sprite and no extras.
    /// </summary>
    private Sprite GetSpriteAt0Point()
    {
        Lantern.SetActive(false);
        Bushes.SetActive(false);
        SetSignpost(-1);
        return null;
    }

    private Sprite GetSpriteAt2Point()
    {
        Lantern.SetActive(false);
        Bushes.SetActive(false);
        SetSignpost(-1);
        // Straight pieces are checked first: no Up or Down gives Horizontal, and no Left or Right
        // gives Vertical with bushes unless a building is on the cell.
        if (!_links.Contains(LinkDirection.Down) && !_links.Contains(LinkDirection.Up))
        {
            return Horizontal;
        }

        if (!_links.Contains(LinkDirection.Left) && !_links.Contains(LinkDirection.Right))
        {
            Bushes.SetActive(true);

            if (IsBuilding) {
                Lantern.SetActive(false);
                Bushes.SetActive(false);
            }

            return Vertical;
        }

        // The remaining pairs are turns, each with a matching signpost unless a building is on the
        // cell. Links {Up, Right} lack Down and Left, so they give TurnDownRight and signpost 1.
        if (!_links.Contains(LinkDirection.Down) && !_links.Contains(LinkDirection.Left))
        {
            SetSignpost(!IsBuilding ? 1 : -1);
            return TurnDownRight;
        }

        if (!_links.Contains(LinkDirection.Down) && !_links.Contains(LinkDirection.Right))
        {
            SetSignpost(!IsBuilding ? 3 : -1);
            return TurnDownLeft;
        }

        if (!_links.Contains(LinkDirection.Up) && !_links.Contains(LinkDirection.Left))
        {
            SetSignpost(!IsBuilding ? 0 : -1);
            return TurnUpRight;
        }

        if (!_links.Contains(LinkDirection.Up) && !_links.Contains(LinkDirection.Right))
        {
            SetSignpost(!IsBuilding ? 2 : -1);
            return TurnUpLeft;
        }

        return null;
    }
    #endregion
}
