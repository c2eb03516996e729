/*
 * Models the build grid: a row-major grid of cells, Size[0] wide and Size[1] high, where the cell
 * with id y*Size[0]+x is stored under that number as a string key. The map owns children for the
 * cells, the cell decals, the building templates and the current constructions. Place, Buy and
 * Remove switch the free flags of cells and raise building events. The helpers below turn a
 * top-left cell and a footprint size into cell ids, check that those cells are free and search
 * outward from the grid's centre for a spot where a template fits.
 */
#region

using Assets.framework.models.buildings;
using Assets.framework.models.cells;
using Assets.game.modelsView.buildings;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.core.events;
using assets.framework.models.users;
using System.Collections.Generic;

#endregion

namespace Assets.framework.models.map
{
    #region

    #endregion
    public class BuilderMap : LazyModel<BuilderMapModel>
    {
        public BuilderMapEvent BuilderMapEvent;

        /// <summary>
        /// The last building id handed out, loaded from "buildings_max_index" and advanced by
        /// GetAndIncrementBuildingsId.
        /// </summary>
        private int _maxBuildingId;

        public BuilderMap(string id, RawNode descrNode, RawNode initNode, BuilderMapEvent builderMapEvent, IUser user)
            : base(id, descrNode, initNode, builderMapEvent, user)
        {
            BuilderMapEvent = builderMapEvent;
            // Read as [width, height]; every conversion below between cell ids and x,y coordinates
            // depends on that order.
            Size = descrNode.GetIntArray("size");
            _maxBuildingId = initNode.GetInt("buildings_max_index", 0);
            AddChild("cell_decals", () => new CellDecals("cell_decals", descrNode.GetNode("cell_decals", '/'), initNode.GetNode("cell_decals", '/'), new CellDecalEvent(), user));
            AddChild("cells", () => new Cells("cells", descrNode.GetNode("cells", '/'), initNode.GetNode("cells", '/'), new CellEvent(), user));
            AddChild("buildings", () => new BuildingTemplates("buildings", descrNode.GetNode("buildings", '/'), initNode.GetNode("buildings", '/'), builderMapEvent.BuildingTemplateEvent, user));
            // The Buildings getter runs when this child is created, so the templates child is
            // fetched at that point.
            AddChild("current_constructions", () => new CurrentConstructions("current_constructions", descrNode.GetNode("current_constructions", '/'), initNode.GetNode("current_constructions", '/'), builderMapEvent.CurrentConstructionEvent, user, Buildings));
        }

        public IList<int> Size { get; private set; }

        public IList<string> Inventory { get; private set; }

        public Cells Cells { get { return (Cells) GetChild("cells"); } }

        public CellDecals CellDecals { get { return (CellDecals) GetChild("cell_decals"); } }

        public BuildingTemplates Buildings { get { return (BuildingTemplates) GetChild("buildings"); } }

        public CurrentConstructions CurrentConstructions { get { return (CurrentConstructions) GetChild("current_constructions"); } }

        /// <summary>
        /// Размещаем группу зданий на карте
        /// </summary>
        /// <param name="buildings">Размещаемые здания</param>
        public void Place(List<BuildingObjectView> buildings, bool makePay = true)
        {
            // сначала очищаем старые занятые ячейки, если они есть
            foreach (var buildingView in buildings)
            {
                // All old cells in the group are freed before any new spot is checked, so
                // buildings moved together can take cells that another member of the group just
                // left. Later buildings in the list see the cells claimed by earlier ones.
                IList<int> cells = buildingView.Building.Cells;
                foreach (int cell in cells)
                {
                    Cells[cell.ToString()].SetFree(true);
                }
            }

            Dictionary<Building, BuildingParams> buildingsParams = new Dictionary<Building, BuildingParams>();

            foreach (var buildingView in buildings)
            {
                // A building with no valid spot is skipped silently, keeping its old cells busy,
                // and it is left out of the event.
                IList<int> newPlace = GetBuildingPlace(buildingView.Building, buildingView.CellId);
                if (newPlace != null)
                {
                    // Only a building that holds no cells yet is charged, so moving a building
                    // that is already placed costs nothing.
                    if (makePay && buildingView.Building.Cells.Count == 0)
                    {
                        buildingView.Building.Level.DefenceEffectPrice.Pay();
                    }

                    // The building's cells must be updated before BuildingParams reads
                    // Building.Cells.
                    buildingView.Building.Place(newPlace);
                    foreach (int newCellId in newPlace)
                    {
                        Cells[newCellId.ToString()].SetFree(false);
                    }

                    // The current level is passed for both level arguments because placing a
                    // building does not change its level.
                    buildingsParams[buildingView.Building] = new BuildingParams(buildingView.Building.Cells,
                                                                                buildingView.Building.Level,
                                                                                buildingView.Building.Level,
                                                                                buildingView.Template);
                }
                else
                {
                    foreach (int oldCellId in buildingView.Building.Cells)
                    {
                        Cells[oldCellId.ToString()].SetFree(false);
                    }
                }
            }

            // The event is raised even when no building in the group could be placed, in which
            // case it carries an empty dictionary.
            Event.Call(BuilderMapEvent.BuildingTemplateEvent.Building.placed, this,
                       new BuildingsParams(buildingsParams), _user);
        }

        public void Buy(BuildingTemplate template, int cellId)
        {
            if (template.Requirement.Check())
            {
                // The caller must pass a cellId where the template fits and whose cells are free,
                // because a null place makes the List constructor throw.
                List<int> cells = new List<int>(GetBuildingPlace(template, cellId));

                // The id is claimed before the template's Buy runs, so the counter advances even
                // if Buy then fails.
                int id = GetAndIncrementBuildingsId();
                Building b = template.Buy(id, cells);

                foreach (int cell in cells)
                {
                    Cells[cell.ToString()].SetFree(false);
                }

                Event.Call(BuilderMapEvent.BuildingTemplateEvent.bought, this,
                           new BuildingTemplateParams(b, template, cellId), _user);
            }
        }

        public void Remove(List<BuildingObjectView> buildings, bool makeAward = true)
        {
            Dictionary<Building, BuildingParams> buildingsParams = new Dictionary<Building, BuildingParams>();

            foreach (var buildingView in buildings)
            {
                foreach (int cell in buildingView.Building.Cells)
                {
                    Cells[cell.ToString()].SetFree(true);
                }

                // The params are captured before the building is removed, so the event carries the
                // cells and level the building had.
                buildingsParams[buildingView.Building] = new BuildingParams(buildingView.Building.Cells,
                                                                            buildingView.Building.Level,
                                                                            buildingView.Building.Level,
                                                                            buildingView.Template);
                if (makeAward)
                {
                    buildingView.Building.Level.DefenceEffectReward.Award();
                }

                buildingView.Building.Remove();
            }

            Event.Call(BuilderMapEvent.BuildingTemplateEvent.Building.removed, this,
                       new BuildingsParams(buildingsParams), _user);
        }

        public int GetAndIncrementBuildingsId()
        {
            // The counter is incremented first, then returned: a stored 5 becomes 6 and 6 is
            // returned, so ids start at 1 on a fresh map.
            return _maxBuildingId = _maxBuildingId + 1;
        }

        /// <summary>
        /// Scans cell ids 0 to Count-1. A dragged building's own cells are left out so that it does
        /// not block itself while being moved.
        /// </summary>
        public List<int> GetBusyCells(Building draggedBuilding = null)
        {
            var busyCells = new List<int>();

            // Определить все занятые ячейки.
            for (int i = 0; i < Cells.Count(); i++)
            {
                if (!Cells[i.ToString()].Free())
                {
                    if (draggedBuilding == null ||
                        (draggedBuilding != null && !draggedBuilding.Cells.Contains(i)))
                    {
                        busyCells.Add(i);
                    }
                }
            }

            return busyCells;
        }

        /// <summary>
        /// Returns the cells of the first spot where the template fits in full, searching from the
        /// centre outward. If nothing fits, the result is an empty list, not null.
        /// </summary>
        public IList<int> GetFreeBuildingPlace(BuildingTemplate template)
        {
            var cells = new List<int>();

            // Нужно сначала сконвертнуть лист в 2-d массив, что бы удобнее было проверять ячейки.
            var field = new int[Size[0], Size[1]];
            for (var y = 0; y < Size[1]; y++)
            {
                for (var x = 0; x < Size[0]; x++)
                {
                    // 1 marks a free cell and 0 a busy one; field is indexed [x, y].
                    field[x, y] = Cells[(y*Size[0] + x).ToString()].Free() ? 1 : 0;
                }
            }

            // The start is the centre column, or the left one of the two middle columns. A width
            // of 5 gives 2 with maxX 2; a width of 6 gives 2 with maxX 3, so offsets reach column
            // 5 on the right and -1 on the left.
            int startXCell = (Size[0]%2 != 0) ? ((Size[0] - 1)/2) : ((Size[0]/2) - 1);
            int startYCell = (Size[1]%2 != 0) ? ((Size[1] - 1)/2) : ((Size[1]/2) - 1);
            int maxX = (Size[0]%2 != 0) ? startXCell : startXCell + 1;
            int maxY = (Size[1]%2 != 0) ? startYCell : startYCell + 1;

            // Пытаемся найти свободную ячейку для размещения здания начиная с центра поля.
            // Мы двигаемся по кругу перебирая ячейки слева/справа, сверху/вниз от центрального элемента.
            // При этом не исключено что на поле не будет ячейки, куда можно разместить здание.
            for (int j = 0; j <= maxY; j++)
            {
                for (int i = 0; i <= maxX; i++)
                {
                    // k chooses the sign pair (+,+), (-,+), (+,-) or (-,-), so each offset i,j
                    // tries up to four mirrored top-left corners around the centre. When i or j is
                    // 0, some corners repeat.
                    for (int k = 0; k < 4; k++)
                    {
                        int xFactor = ((k % 2) != 0) ? (-1) : 1;
                        int yFactor = ((k / 2) != 0) ? (-1) : 1;
                        int xOffset = startXCell + (i * xFactor);
                        int yOffset = startYCell + (j * yFactor);

                        cells = GetCellsForBuilding(xOffset, yOffset, template, field);
                        // GetCellsForBuilding drops cells that are busy or off the grid, so a
                        // count below the footprint area means the template does not fit at this
                        // corner.
                        if (cells.Count < template.Size[0]*template.Size[1])
                        {
                            cells.Clear();
                        }
                        else
                        {
                            return cells;
                        }
                    }
                }
            }

            return cells;
        }

        public int GetNextFreeCell(int cell)
        {
            // The scan starts at the given cell itself and returns -1 when no cell at or after it
            // is free.
            for (int i = cell; i < Cells.Count(); i++)
            {
                if (Cells[i.ToString()].Free())
                {
                    return int.Parse(Cells[i.ToString()].Id);
                }
            }

            return -1;
        }

        /// <summary>
        /// Collects only the in-grid, free cells of a template-sized block whose top-left corner is
        /// at xCell,yCell. The caller decides whether the block fits by comparing the count with
        /// the footprint area.
        /// </summary>
        private List<int> GetCellsForBuilding(int xCell, int yCell, BuildingTemplate template, int[,] field)
        {
            var cells = new List<int>();

            for (var i = 0; i < template.Size[0]; i++)
            {
                for (var j = 0; j < template.Size[1]; j++)
                {
                    int xCellConvert = xCell + i;
                    int yCellConvert = yCell + j;

                    if (xCellConvert >= 0 && xCellConvert < Size[0] &&
                        yCellConvert >= 0 && yCellConvert < Size[1])
                    {
                        if (field[xCellConvert, yCellConvert] == 1)
                        {
                            // For example, x 3 and y 2 on a grid 10 wide give id 23.
                            cells.Add(xCellConvert + yCellConvert*Size[0]);
                        }
                    }
                }
            }

            return cells;
        }

        /// <summary>
        /// Cells the building already holds count as free, so a building can be shifted onto part
        /// of its own footprint. A null footprint from GetBuildingCells is passed through.
        /// </summary>
        public IList<int> GetBuildingPlace(Building targetBuilding, int targetCell)
        {
            List<int> cells = GetBuildingCells(targetBuilding.Size, targetCell);

            if (cells != null)
            {
                foreach (int cell in cells)
                {
                    if (!Cells[cell.ToString()].Free() && 
                        !targetBuilding.Cells.Contains(cell))
                    {
                        return null;
                    }
                }
            }

            return cells;
        }

        /// <summary>
        /// A template has no cells yet, so any busy cell rejects the spot.
        /// </summary>
        public IList<int> GetBuildingPlace(BuildingTemplate targetBuildingTemplate, int targetCell)
        {
            List<int> cells = GetBuildingCells(targetBuildingTemplate.Size, targetCell);

            if (cells != null)
            {
                foreach (int cell in cells)
                {
                    if (!Cells[cell.ToString()].Free())
                    {
                        return null;
                    }
                }
            }

            return cells;
        }

        /// <summary>
        /// This returns the footprint cell ids with targetCell as the top-left corner, or null if
        /// it does not fit on the grid.
        /// </summary>
        public List<int> GetBuildingCells(IList<int> sizeBuilding, int targetCell)
        {
            List<int> cells = new List<int>();

            for (int i = 0; i < sizeBuilding[1]; i++)
            {
                for (int j = 0; j < sizeBuilding[0]; j++)
                {
                    // Row i of the footprint starts Size[0] ids below the target. With width 10
                    // and height 10, target 8 and size [3,1], the ids are 8, 9 and 10; 10 lies on
                    // row 1 rather than row 0, so it is dropped, the count 2 is not 3, and the
                    // method returns null.
                    var cellId = i*Size[0] + j + targetCell;
                    var buildingLine = targetCell/Size[0];
                    var cellLine = cellId/Size[0];
                    // The row test rejects footprints that wrap past the right edge, and the area
                    // test rejects footprints that run past the bottom row.
                    if (buildingLine + i == cellLine && cellId < Size[0]*Size[1])
                    {
                        cells.Add(cellId);
                    }
                }
            }

            // Any dropped cell means the footprint does not fit on the grid.
            if (cells.Count != sizeBuilding[0]*sizeBuilding[1])
            {
                return null;
            }

            return cells;
        }

        protected override BuilderMapModel Factory()
        {
            // The map's own model is built from the init node alone.
            return new BuilderMapModel(_initNode);
        }

        /// <summary>
        /// Nothing to do here, because the constructor already registers all children.
        /// </summary>
        public override void Initialization()
        {
        }
    }
}
