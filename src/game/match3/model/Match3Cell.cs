/*
 * Models one board cell that holds at most one main element and one separate trigger element,
 * stores neighbour cell ids in eight direction slots, and answers neighbourhood queries from those
 * slots. Elements are placed and removed through SetElement and ClearElement, or the task-element
 * pair for the trigger. These methods raise the cell's events, register or drop the element as a
 * child model by its UniqueHash, and only then update the Element or Trigger property. Setting a
 * main element activates the trigger with the new element as activator, and a visual clear
 * activates it as well. Destroy tears both elements down by cutting their back-references, without
 * raising any events.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.events;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.game.match3.model.elements;
using Assets.game.match3.model.events;
using Assets.game.match3.model.events.modelParams;
using assets.framework.core.factories;

namespace Assets.game.match3.model
{
    public class Match3Cell : ModelBase
    {
        /// <summary>
        /// A new list is built on every access, so callers may change it without affecting anyone
        /// else. GetLinks walks it in this order, Down first and Right last, which fixes the order
        /// of the square-link results.
        /// </summary>
        public static List<LinkDirection> AllDirections
        {
            get
            {
                return new List<LinkDirection>
                       {
                               LinkDirection.Down,
                               LinkDirection.DownLeft,
                               LinkDirection.DownRight,
                               LinkDirection.Up,
                               LinkDirection.UpLeft,
                               LinkDirection.UpRight,
                               LinkDirection.Left,
                               LinkDirection.Right
                       };
            }
        }

        /// <summary>
        /// Only the four orthogonal directions, also rebuilt on every access.
        /// </summary>
        public static List<LinkDirection> CrossDirections
        {
            get
            {
                return new List<LinkDirection>
                       {
                               LinkDirection.Down,
                               LinkDirection.Up,
                               LinkDirection.Left,
                               LinkDirection.Right
                       };
            }
        }

        protected IUser User { get; private set; }
        public bool TestMarker;

        /// <summary>
        /// Supplies the event descriptors for every clear and set notification this cell raises,
        /// and the element event handed to the factory for new elements.
        /// </summary>
        private readonly Match3CellEvent _match3CellEvent;
        
        /// <summary>
        /// Neighbour cell ids indexed by (int)LinkDirection; every lookup in this class reads this
        /// array and treats -1 as no neighbour in that direction.
        /// </summary>
        public int[] ElementsLinks { get; private set; }
        public int[] FieldLinks { get; private set; }
        public ElementBase Element { get; private set; }
        public ElementBase Trigger { get; private set; }
        public bool IsHarvested = false;
        public int UnderTheDomeId;

        /// <summary>
        /// Emptiness depends only on the main element, so a cell that holds just a Trigger still
        /// counts as empty.
        /// </summary>
        public bool IsEmpty
        {
            get { return Element == null; }
        }

        public bool IsModified { get; set; }
        public bool IsEffectImmunity;
        public bool IsCreator { get; set; }
        public bool IsDropdown { get; set; }
        public int Id { get; private set; }
        public int Row { get; set; }
        public int Col { get; set; }
        public bool IsTeleport { get; private set; }
        public Match3Cell InCell { get; private set; }
        public Match3Cell OutCell { get; private set; }

        /// <summary>
        /// Public backing field of StartTime; writing either one changes the same value, which
        /// SetElement uses as the default start time for a new element.
        /// </summary>
        public float _StartTime;
        public float StartTime
        {
            get
            {
                return _StartTime;
            }
            set
            {
                _StartTime = value;
            }
        }
        public float CreateTime { get; set; }

        public float LastDuration { get; set; }
        public float SendTime { get; set; }
        public bool IsStoped { get; set; }
        public float PrevCreateTime = 0;
        /// <summary>
        /// SetElement uses this list itself as the new element's Chain when the replaced element
        /// left no chain, so appending to that chain also grows this list.
        /// </summary>
        public List<int> TempChain = new List<int>();
        public List<int> ActivatedCells = new List<int>();
        public int ActivatorCell = -1;
        public string AnimationEffect = string.Empty;

        /// <summary>
        /// Both link arrays start zero-filled. The -1 no-link marker the lookups expect must be
        /// written into them before those lookups run.
        /// </summary>
        public Match3Cell(int id, Match3CellEvent match3CellEvent, IUser user)
        {
            User = user;
            _match3CellEvent = match3CellEvent;
            FieldLinks = new int[8];
            ElementsLinks = new int[8];
            Id = id;
        }

        /// <summary>
        /// Makes this cell the entrance and outCell the exit of one teleport pair. Both cells end
        /// up with IsTeleport set, InCell pointing here and OutCell pointing at the exit, so either
        /// end can reach the other.
        /// </summary>
        public void SetAsTeleportIn(Match3Cell outCell)
        {
            IsTeleport = true;
            InCell = this;
            OutCell = outCell;
            outCell.IsTeleport = true;
            outCell.InCell = InCell;
            outCell.OutCell = OutCell;
        }

        public bool CompareElements(Match3Cell cell)
        {
            // False when either cell is empty; otherwise the element's own Compare decides.
            return !IsEmpty && !cell.IsEmpty && Element.Compare(cell.Element);
        }

        /// <summary>
        /// Проверяет есть ли ссылка на конкретную ячеек
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        public bool CheckLink(Match3Cell cell)
        {
            // Scans all eight slots, diagonals included, and returns on the first slot holding the
            // other cell's id.
            foreach (int t in ElementsLinks)
            {
                if (cell.Id == t)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Возвращает направление линка, если таковой имеется
        /// </summary>
        public LinkDirection? CheckLinkDirection(int cellId)
        {
            // Slots are tested clockwise starting from Left, so if the same id sits in two slots,
            // the earlier one in this order is returned.
            if (cellId == ElementsLinks[(int)LinkDirection.Left]) return LinkDirection.Left;
            if (cellId == ElementsLinks[(int)LinkDirection.UpLeft]) return LinkDirection.UpLeft;
            if (cellId == ElementsLinks[(int)LinkDirection.Up]) return LinkDirection.Up;
            if (cellId == ElementsLinks[(int)LinkDirection.UpRight]) return LinkDirection.UpRight;
            if (cellId == ElementsLinks[(int)LinkDirection.Right]) return LinkDirection.Right;
            if (cellId == ElementsLinks[(int)LinkDirection.DownRight]) return LinkDirection.DownRight;
            if (cellId == ElementsLinks[(int)LinkDirection.Down]) return LinkDirection.Down;
            if (cellId == ElementsLinks[(int)LinkDirection.DownLeft]) return LinkDirection.DownLeft;
            return null;
        }

        /// <summary>
        /// Возвращает направление линка, если таковой имеется
        /// </summary>
        public LinkDirection? CheckCrossLink(Match3Cell cell)
        {
            // Only orthogonal slots are checked, so a diagonal neighbour yields null.
            if (cell.Id == ElementsLinks[(int)LinkDirection.Left]) return LinkDirection.Left;
            if (cell.Id == ElementsLinks[(int)LinkDirection.Right]) return LinkDirection.Right;
            if (cell.Id == ElementsLinks[(int)LinkDirection.Down]) return LinkDirection.Down;
            if (cell.Id == ElementsLinks[(int)LinkDirection.Up]) return LinkDirection.Up;
            return null;
        }

        /// <summary>
        /// Получить список ячеек по которым можем итерироваться
        /// </summary>
        /// <returns></returns>
        public List<int> GetCrossLinks()
        {
            // Results come out in the order Left, Right, Down, Up, with missing neighbours
            // skipped.
            List<int> result = new List<int>();
            if (ElementsLinks[(int)LinkDirection.Left] != -1)
                result.Add(ElementsLinks[(int)LinkDirection.Left]);

            if (ElementsLinks[(int)LinkDirection.Right] != -1)
                result.Add(ElementsLinks[(int)LinkDirection.Right]);

            if (ElementsLinks[(int)LinkDirection.Down] != -1)
                result.Add(ElementsLinks[(int)LinkDirection.Down]);

            if (ElementsLinks[(int)LinkDirection.Up] != -1)
                result.Add(ElementsLinks[(int)LinkDirection.Up]);

            return result;
        }

        /// <summary>
        /// Возвращает набор линков на ячейке с заданным размером
        /// </summary>
        /// <param name="size"></param>
        /// <param name="map"></param>
        /// <returns></returns>
        public List<int> GetAnySquareLinks(int size, Match3Map map)
        {
            // Grows a square ring by ring: each pass adds every neighbour of every cell gathered
            // so far. On an open board, size 1 gives the 8 surrounding cells and size 2 gives 24,
            // a 5x5 block minus this cell. Size 0 gives an empty list. Holes and board edges cut
            // the growth because only stored links are followed.
            List<int> elements = new List<int> { Id };

            for (int i = 0; i < size; i++)
            {
                // Neighbours are collected first and merged afterwards, because adding to elements
                // while the foreach enumerates it would throw InvalidOperationException.
                List<List<int>> tempLinks = new List<List<int>>();
                foreach (int link in elements)
                {
                    tempLinks.Add(GetSquareLinksForCell(map[link]));
                }
                foreach (List<int> links in tempLinks)
                {
                    foreach (int link in links)
                    {
                        if (!elements.Contains(link))
                        {
                            elements.Add(link);
                        }
                    }
                }
            }
            // The seed cell is taken out so the result holds only surrounding cells.
            elements.Remove(Id);
            return elements;
        }

        /// <summary>
        /// Возвращает набор линков на ячейке
        /// </summary>
        /// <returns></returns>
        public List<int> GetSquareLinks()
        {
            return GetSquareLinksForCell(this);
        }

        public Dictionary<int, LinkDirection> GetSquareLinksWithDirections()
        {
            return GetSquareLinksWithDirectionsForCell(this);
        }

        public static List<int> GetLinks(Match3Cell cell, List<LinkDirection> directions)
        {
            List<int> result = new List<int>();
            foreach (LinkDirection dir in directions)
            {
                // Slots holding -1 are skipped, so the result lists only existing neighbours in
                // the order of directions.
                if (cell.ElementsLinks[(int)dir] != -1)
                    result.Add(cell.ElementsLinks[(int) dir]);
            }

            return result;
        }

        public static Dictionary<int, LinkDirection> GetLinksWithDirections(Match3Cell cell, List<LinkDirection> directions)
        {
            Dictionary<int, LinkDirection> result = new Dictionary<int, LinkDirection>();
            foreach (LinkDirection dir in directions)
            {
                // Dictionary.Add throws ArgumentException if two directions hold the same cell id.
                if (cell.ElementsLinks[(int)dir] != -1)
                    result.Add(cell.ElementsLinks[(int)dir], dir);
            }
            return result;
        }

        public static List<int> GetSquareLinksForCell(Match3Cell cell)
        {
            return GetLinks(cell, AllDirections);
        }

        public static Dictionary<int, LinkDirection> GetSquareLinksWithDirectionsForCell(Match3Cell cell)
        {
            return GetLinksWithDirections(cell, AllDirections);
        }

        /// <summary>
        /// Возвращает набор линков на ячейке
        /// </summary>
        public List<int> Get2x2SquareLinks()
        {
            // Chooses a 2x2 block containing this cell and returns its other three cells. Only the
            // Down and Right slots are tested; the four branches cover every combination of the
            // two, so exactly three ids are always added. The remaining entries are copied as
            // stored, and any of them may be -1.
            List<int> result = new List<int>();
            if (ElementsLinks[(int) LinkDirection.Down] != -1 && ElementsLinks[(int) LinkDirection.Right] != -1)
            {
                result.Add(ElementsLinks[(int) LinkDirection.Down]);
                result.Add(ElementsLinks[(int) LinkDirection.Right]);
                result.Add(ElementsLinks[(int) LinkDirection.DownRight]);
            }
            else if (ElementsLinks[(int) LinkDirection.Down] == -1 && ElementsLinks[(int) LinkDirection.Right] == -1)
            {
                // With no cell below and none to the right, the block grows up and left.
                result.Add(ElementsLinks[(int) LinkDirection.Up]);
                result.Add(ElementsLinks[(int) LinkDirection.Left]);
                result.Add(ElementsLinks[(int) LinkDirection.UpLeft]);
            }
            else if (ElementsLinks[(int) LinkDirection.Down] == -1 && ElementsLinks[(int) LinkDirection.Right] != -1)
            {
                // With no cell below but one to the right, the block grows up and right.
                result.Add(ElementsLinks[(int) LinkDirection.Up]);
                result.Add(ElementsLinks[(int) LinkDirection.Right]);
                result.Add(ElementsLinks[(int) LinkDirection.UpRight]);
            }
            else if (ElementsLinks[(int) LinkDirection.Down] != -1 && ElementsLinks[(int) LinkDirection.Right] == -1)
            {
                // With a cell below but none to the right, the block grows down and left.
                result.Add(ElementsLinks[(int) LinkDirection.Down]);
                result.Add(ElementsLinks[(int) LinkDirection.Left]);
                result.Add(ElementsLinks[(int) LinkDirection.DownLeft]);
            }
            return result;
        }

        /// <summary>
        /// Чистим текущий элемент
        /// </summary>
        public void ClearElement(List<int> cells = null, bool visually = false, string effect = "", bool activeTrigger = true)
        {
            // Clearing an empty cell does nothing and raises no event.
            if (Element == null)
                return;
            // The ids are copied into a new list, so the event's array does not change if the
            // caller's list (for example the element's Chain) is modified later.
            List<int> ch = new List<int>();
            if (cells != null)
                ch.AddRange(cells);
            else
                ch.Add(Id);

            // The clear event fires while Element is still set, so listeners can still reach the
            // element through both the params and the cell.
            Event.Call(_match3CellEvent.eClear,
                       this,
                       new ClearElementParams(visually, effect, Element, ch.ToArray()));

            // The child model is removed by UniqueHash before the reference is dropped.
            RemoveChild(Element.UniqueHash);
            Element = null;

            // The trigger is activated only on a visual clear that has not opted out; it gets no
            // activator.
            if (visually && activeTrigger)
                ActivateTrigger();

        }

        public void ClearTaskElement(List<int> cells = null, bool visually = false, string effect = "")
        {
            // Mirrors ClearElement for the trigger slot, but raises the tClear event and activates
            // nothing.
            if (Trigger == null)
                return;
            List<int> ch = new List<int>();
            if (cells != null)
                ch.AddRange(cells);
            else
                ch.Add(Id);

            Event.Call(_match3CellEvent.tClear,
                       this,
                       new ClearElementParams(visually, effect, Trigger, ch.ToArray()));

            RemoveChild(Trigger.UniqueHash);
            Trigger = null;
        }

        /// <summary>
        /// Устанавливаем элемент на клетку
        /// </summary>
        public ElementBase SetElement(string id, RawNode rawNode, RawNode param, Match3Map map, bool visually = false)
        {
            List<int> ch = new List<int>();
            // A new element inherits the cell's StartTime, or the replaced element's StartTime
            // when one exists.
            float st = StartTime;
            if (Element != null)
            {
                // base_building is read from the incoming element's node, not the old element's,
                // and decides how the old element leaves.
                string baseBuilding = rawNode.GetString("base_building", string.Empty);
                if (Element.Chain != null && Element.Chain.Count > 0)
                    ch.AddRange(Element.Chain);

                // For these two building kinds the outgoing element gets a 0.6 destroy delay and
                // is cleared with the "destroy" effect; every other kind uses "create".
                if (baseBuilding == "infects")
                {
                    Element.DestroyDelay = 0.6f;
                }
                if (baseBuilding == "spike_trap")
                {
                    Element.DestroyDelay = 0.6f;
                }
                st = Element.StartTime;
                // The old element's Chain goes into ClearElement as the cell list, and
                // activeTrigger keeps its default, so a visual replacement fires the trigger once
                // for the clear and again below.
                ClearElement(Element.Chain, visually, baseBuilding != "infects" && baseBuilding != "spike_trap" ? "create" : "destroy");
            }

            // The concrete element class comes from the node's "type" string, which the factory
            // maps to a type built on ElementBase.
            ElementBase el = (ElementBase)FactoryManager.Instance.Build<string, RawNode, ElementEvent, RawNode, Match3Map, Match3Cell>(typeof(ElementBase), rawNode.GetString("type", string.Empty), id, rawNode, _match3CellEvent.Element, param, map, this);
            el.StartTime = st;
            // A chain inherited from the old element keeps growing. For example, an old chain [3,
            // 4] on cell 5 gives the new element [3, 4, 5]. Without an inherited chain, the cell's
            // TempChain list itself becomes the chain.
            el.Chain = ch.Count > 0 ? ch : TempChain;
            el.Chain.Add(Id);

            // eSet fires before the element is attached and before Element is assigned. Listeners
            // therefore see the new element only through the params.
            Event.Call(_match3CellEvent.eSet,
                       this,
                       new SetElementParams(visually, el));

            AddChild(el.UniqueHash, el, true);


            Element = el;

            // The trigger is activated with the newly placed element as activator.
            ActivateTrigger(el);

            return el;
        }

        /// <summary>
        /// Усстанавливаем элемент на клетку, без создания нового объекта
        /// </summary>
        public ElementBase SetElement(ElementBase element, bool atachModel = true, bool visually = false)
        {
            List<int> ch = new List<int>();

            if (Element != null)
            {
                if (Element.Chain != null && Element.Chain.Count > 0)
                    ch.AddRange(Element.Chain);

                // An existing element is cleared with the "nothing" effect.
                ClearElement(Element.Chain, visually, "nothing");
            }

            // Slot 0 of LinkedCells is made to point at this cell, either overwriting the first
            // entry or creating it.
            if (element.LinkedCells.Count > 0)
                element.LinkedCells[0] = Id;
            else
                element.LinkedCells.Add(Id);

            element.Cell = this;

            Event.Call(_match3CellEvent.eSet,
                       this,
                       new SetElementParams(visually, element));

            // With atachModel false, the element becomes the cell's Element without being
            // registered as a child model.
            if (atachModel)
                AddChild(element.UniqueHash, element, true);

            Element = element;

            ActivateTrigger(element);

            return Element;
        }

        public void SetTaskElement(string id, RawNode rawNode, Match3Map map, bool visually = false)
        {
            // An existing trigger is cleared non-visually and with no effect before the new one is
            // built.
            if (Trigger != null)
            {
                ClearTaskElement();
            }

            // Built with an empty param node, and unlike SetElement it does not activate anything.
            Trigger = (ElementBase)FactoryManager.Instance.Build<string, RawNode, ElementEvent, RawNode, Match3Map, Match3Cell>(typeof(ElementBase), rawNode.GetString("type", string.Empty), id, rawNode, _match3CellEvent.Element, RawNode.emptyNode, map, this);
            Event.Call(_match3CellEvent.tSet,
                       this,
                       new SetElementParams(visually, Trigger));

            AddChild(Trigger.UniqueHash, Trigger, true);
        }

        public bool IsCanMove()
        {
            // Each of these permission checks answers false for an empty cell and otherwise asks
            // the element whether it allows that action type.
            return IsEmpty == false && Element.CanAction(ActionType.Move);
        }

        public bool IsCanSwitch()
        {
            return IsEmpty == false && Element.CanAction(ActionType.Switch);
        }
        
        public bool IsDestroyable()
        {
            return IsEmpty == false && Element.CanAction(ActionType.Destroy); 
        }

        public bool CanBeDamaged()
        {
            return IsEmpty == false && Element.CanAction(ActionType.Damage);
        }

        public bool CanActivate()
        {
            return IsEmpty == false && Element.CanAction(ActionType.Activate);
        }

        /// <summary>
        /// Возвращает, может ли элемент быть выделен
        /// </summary>
        public bool IsCanCompare()
        {
            if (IsEmpty)
                return false;
            // The element's CanCompare flag is checked first. An attached effect can only veto it,
            // turning true into false, never the reverse.
            bool canCompare = Element.CanCompare;

            if (canCompare && Element.CurrentEffect != null)
                canCompare = Element.CurrentEffect.CheckRules(ActionType.Compare);

            return canCompare;
        }

        /// <summary>
        /// Активация элемента
        /// </summary>
        /// <param name="activator"></param>
        public void ActivateElement(ElementBase activator = null)
        {
            if (IsEmpty)
                return;
            
            // Does nothing on an empty cell; otherwise the optional activator is passed straight
            // to the element.
            Element.Activate(activator);
        }

        /// <summary>
        /// Активация элемента
        /// </summary>
        /// <param name="activator"></param>
        public void ActivateTrigger(ElementBase activator = null)
        {
            if (Trigger != null)
                Trigger.Activate(activator);
        }

        public void Destroy()
        {
            // The element's links to its animation target, combine targets, map, cell and effect
            // are cut before it is removed as a child. Unlike ClearElement, no event is raised and
            // the trigger is not activated.
            if (Element != null)
            {
                Element.AnimationTarget = null;
                if (Element.CombineTargets != null)
                    Element.CombineTargets.Clear();
                Element.Map = null;
                Element.Cell = null;
                if (Element.CurrentEffect != null)
                {
                    Element.CurrentEffect.Creater = null;
                    Element.CurrentEffect.SelfElement = null;
                }
                RemoveChild(Element.UniqueHash);
            }
            Element = null;
            // The trigger gets the same teardown as the main element, so both slots end up null.
            if (Trigger != null)
            {
                Trigger.AnimationTarget = null;
                if (Trigger.CombineTargets != null)
                    Trigger.CombineTargets.Clear();
                Trigger.Map = null;
                Trigger.Cell = null;
                if (Trigger.CurrentEffect != null)
                {
                    Trigger.CurrentEffect.Creater = null;
                    Trigger.CurrentEffect.SelfElement = null;
                }
                RemoveChild(Trigger.UniqueHash);
            }
            Trigger = null;
        }
    }
}
