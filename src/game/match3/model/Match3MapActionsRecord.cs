/*
 * Builds a timed animation script for a match-3 board. Each Record method appends an ActionRecord
 * (type, element, cells, start time, duration) to this list. It then pushes forward the StartTime
 * of the element and of the affected cells of _map, so the next action recorded on them begins
 * after this one ends. Timing therefore depends on call order: the element StartTime and Speed and
 * the cell StartTime, SendTime and CreateTime fields act as shared clocks, read before they are
 * written back. Methods taking IModelParams cast it with as, so a params object of the wrong type
 * becomes null and fails on first member access.
 */
using System.Collections.Generic;
using Assets.game.match3.model.elements;
using Assets.game.match3.model.events.modelParams;
using UnityEngine;
using assets.framework.core.events;

namespace Assets.game.match3.model
{
    /// <summary>
    /// Records are kept in the order the calls were made; their StartTime values need not increase
    /// along the list, since each comes from the clock of a different element or cell.
    /// </summary>
    public class Match3MapActionsRecord: List<ActionRecord>
    {
        /// <summary>
        /// Board whose cells are looked up by id; most recording methods read and advance the
        /// per-cell time fields through it.
        /// </summary>
        private readonly Match3Map _map;

        public Match3MapActionsRecord(Match3Map map)
        {
            _map = map;
        }

        public void RecordBooster(IModelParams mparams)
        {
            BoosterParams bParams = mparams as BoosterParams;
            // Non-visual boosters leave no record; a StartTime of -1 means none was given, so the
            // value from _map.MaxTime() is used instead.
            if (!bParams.IsVisual)
                return;

            Add(new ActionRecord
            {
                Type = bParams.Type,
                Booster = bParams.BoosterMatch3,
                StartTime = (bParams.StartTime != -1) ? bParams.StartTime : _map.MaxTime()
            });
        }

        public void RecordInteraction(IModelParams mparams)
        {
            InteractionParams iParams = mparams as InteractionParams;

            Add(new ActionRecord
            {
                Type = iParams.Type,
                Interaction = iParams.Interaction,
                StartTime = (iParams.StartTime != -1) ? iParams.StartTime : _map.MaxTime()
            });
        }

        public void RecordAction(IModelParams mparams)
        {
            ElementTargetParams target = mparams as ElementTargetParams;
            ElementBase element = target.Element;
            ActionType eType = target.Type;

            // Taking damage is recorded as instantaneous (duration 0); any other action lasts the
            // element's ActivateDuration.
            var increment = eType == ActionType.GetDamage;
            var duration = !increment ? element.ActivateDuration : 0;

            int targetKey = target.TargetCellId;
            float timer = 0;
            // A target cell id of -1 means no target; otherwise the record is delayed by 0.2 per
            // cell of straight-line grid distance, e.g. from col 0, row 0 to col 3, row 4 is 5
            // cells, so a 1.0 delay.
            if (targetKey != -1)
            {
                Vector2 from = new Vector2(element.Cell.Col, element.Cell.Row);
                Vector2 to = new Vector2(_map[targetKey].Col, _map[targetKey].Row);

                timer = (from - to).magnitude * 0.2f;
            }

            Add(new ActionRecord
            {
                Type = eType,
                Element = element,
                TypeForCells = target.TypeForCells,
                Cells = target.Cells,
                CellId = element.Cell.Id,
                Damage = target.Damage,
                CritDamage = target.CritDamage,
                Duration = duration,
                HideFx = target.HideFx,
                StartTime = element.StartTime + timer,
            });

            // The busy-until time leaves out the travel delay in timer, so linked and target cells
            // are freed at element.StartTime + duration.
            float maxTime = element.StartTime + duration;

            foreach (var cellLinkedId in element.LinkedCells)
            {                
                // Max keeps a cell that is already busy until later from being moved earlier.
                _map[cellLinkedId].StartTime = Mathf.Max(_map[cellLinkedId].StartTime, maxTime);
            }

            element.StartTime = maxTime;

            foreach (var cellId in target.Cells)
            {
                _map[cellId].StartTime = Mathf.Max(_map[cellId].StartTime, maxTime);
            }
        }

        public void RecordSorting(ElementBase moveElement, int keyTo, int keyFrom, LinkDirection direction, bool fromCreater = false)
        {
            // A null moveElement means the element already sitting in the destination cell is the
            // one being moved.
            ElementBase element = moveElement ?? _map[keyTo].Element;
            moveElement = element;
            if (fromCreater)
            {
                // A spawn cannot start before the destination cell is free, so the creator cell's
                // CreateTime is raised to it when lower.
                if (_map[keyFrom].CreateTime < _map[keyTo].StartTime)
                {
                    _map[keyFrom].CreateTime = _map[keyTo].StartTime;
                }

                moveElement.StartTime = _map[keyFrom].CreateTime;
            }
            else
            {
                // Sideways or downward moves also wait until the destination has sent on its
                // previous element (SendTime); waiting resets Speed so the element starts again
                // from rest, and the source cell is held busy until the element leaves.
                if (direction != LinkDirection.Up && moveElement.StartTime < _map[keyTo].SendTime)
                {
                    moveElement.StartTime = _map[keyTo].SendTime;
                    _map[keyFrom].StartTime = moveElement.StartTime;
                    
                    moveElement.Speed = 0;
                }
                if ((moveElement.StartTime < _map[keyTo].StartTime))
                {
                    moveElement.StartTime = _map[keyTo].StartTime;
                    _map[keyFrom].StartTime = moveElement.StartTime;
                    //элемент падая ждет пока элемент под ним уничтожится очистится
                    moveElement.Speed = 0;
                }
            }

            // Creator spawns pass -1 as the source, so the travel is measured from one row above
            // the destination, a distance of one cell.
            var duration = GetElementDuration(keyTo, fromCreater ? -1 : keyFrom, direction, element);

            Add(new ActionRecord
            {
                Type = ActionType.Move,
                Element = element,
                LinkDirection = direction,
                MoveFromId = keyFrom,
                MoveToId = keyTo,
                CellId = keyTo,
                FromCreater = fromCreater,
                Cells = new List<int>
                {
                    keyTo
                },
                Duration = duration,
                StartTime = moveElement.StartTime
            });

            // когда вверх летит (клик своба) не нужно ждать, пока он примет позицию в первой ячейке, 
            // чтобы перейти ко второй
            // Поэтому вначале устанавливается время прилета, а расчет анимации идет от результата
            _map[keyTo].SendTime = direction == LinkDirection.Up ? moveElement.StartTime + duration : moveElement.StartTime;

            // The element's clock now points at its arrival, so a chained RecordSorting call for
            // the next cell starts from there.
            moveElement.StartTime += duration;

            if (fromCreater)
            {
                // Spawns from the same creator cell are staggered by 0.125, e.g. a CreateTime of
                // 1.0 gives spawns at 1.0, 1.125 and 1.25 when the destinations are already free.
                _map[keyFrom].CreateTime += 0.125f;
            }
        }

        public void RecordTeleport(ElementBase moveElement, int keyTo, int keyFrom)
        {
            if ((moveElement.StartTime < _map[keyTo].StartTime))
            {
                moveElement.StartTime = _map[keyTo].StartTime;
                _map[keyFrom].StartTime = moveElement.StartTime;
                //элемент падая ждет пока элемент под ним уничтожится очистится
                moveElement.Speed = 0;
            }
            // Passing keyTo as both ends gives zero distance, which GetElementDuration turns into
            // one cell, so a teleport takes the accelerated time to cover one cell from the
            // current Speed.
            var duration = GetElementDuration(keyTo, keyTo, LinkDirection.Up, moveElement);

            Add(new ActionRecord
            {
                Type = ActionType.Teleport,
                Element = moveElement,
                MoveFromId = keyFrom,
                MoveToId = keyTo,
                CellId = keyTo,
                Cells = new List<int> { keyTo },
                Duration = duration,
                StartTime = moveElement.StartTime
            });

            moveElement.StartTime += duration;
        }

        private float GetElementDuration(int keyTo, int keyFrom, LinkDirection direction, ElementBase element)
        {
            // Moves other than Up run at a fixed 8 cells per time unit; Up moves continue from the
            // element's current Speed and accelerate.
            float v0 = direction != LinkDirection.Up ? 8 : element.Speed;
            float acceleration = element.Acelerate;

            //если всплытие(пузырек) то это точка, откуда не долетает на экран
            Vector2 from = new Vector2(keyFrom != -1 ? _map[keyFrom].Col : _map[keyTo].Col, keyFrom != -1 ? _map[keyFrom].Row : _map[keyTo].Row - 1);
            Vector2 to = new Vector2(_map[keyTo].Col, _map[keyTo].Row);

            float distance = (from - to).magnitude; // в долях клетки
            //чтобы лепестки, когда так вниз летят, долетали
            if (distance == 0)
            {
                // A zero distance, as when both ends are the same cell, is treated as one cell so
                // the move still takes time.
                distance = 1;
            }

            float time;
            if (direction == LinkDirection.Up)
            {
                // Solves distance = v0*t + a*t*t/2 for t; e.g. v0 0, acceleration 2, distance 1
                // gives t = sqrt(4)/2 = 1 and a final Speed of 2, which the next Up leg starts
                // from.
                time = (Mathf.Sqrt(v0 * v0 + 2 * acceleration * distance) - v0) / acceleration;
                element.Speed = v0 + acceleration * time;
            }
            else
            {
                // E.g. a two-cell drop takes 2/8 = 0.25.
                time = distance / v0;
                element.Speed = v0;
            }

            return time;
        }


        public void MoveFromTo(ElementBase element, int fromId, int toId)
        {
            var tr = new Vector2(_map[fromId].Col, _map[fromId].Row) - new Vector2(_map[toId].Col, _map[toId].Row);
            // Travels at a fixed 7 cells per time unit, with no acceleration and no change to the
            // element's Speed.
            var duration = tr.magnitude / 7;

            // If leaving at the source's current time would arrive before the destination is free,
            // departure is pushed later; e.g. a 7-cell move (duration 1) from a cell at 2 into a
            // cell at 4 departs at 4 and arrives at 5.
            if (_map[fromId].StartTime + duration < _map[toId].StartTime)
            {
                _map[fromId].StartTime = _map[toId].StartTime;
            }

            // The destination's clock becomes the arrival time, and the record below uses that
            // arrival time as its StartTime.
            _map[toId].StartTime = _map[fromId].StartTime + duration;

            // Appended to _map.Record rather than through this instance's Add, and flagged
            // SpecialMove.
            _map.Record.Add(new ActionRecord
                {
                    Type = ActionType.Move,
                    Element = element,
                    MoveFromId = fromId,
                    MoveToId = toId,
                    CellId = toId,
                    Cells = new List<int>
                    {
                        toId
                    },
                    Duration = duration,
                    StartTime = _map[toId].StartTime,
                    SpecialMove = true
                }
            );
        }

        public void RecordElCreating(IModelParams mparams)
        {
            SetElementParams ballParams = mparams as SetElementParams;

            float duration = ballParams.Element.CreateDuration;
            float startTime = ballParams.Element.StartTime;

            Add(new ActionRecord
            {
                Type = ActionType.Create,
                Element = ballParams.Element,
                CellId = ballParams.CellId,
                Cells = ballParams.Element.Chain,
                TypeForCells = ballParams.TypeForCells,
                Duration = duration,
                StartTime = startTime,
                AnimationEffect = ballParams.AnimationEffect
            });
            // Element and cells stay busy until creation ends; unlike RecordAction, the cell times
            // are overwritten, not raised with Max.
            ballParams.Element.StartTime = startTime + duration;

            _map[ballParams.CellId].StartTime = ballParams.Element.StartTime;
            foreach (var cellId in ballParams.Element.Chain)
            {
                _map[cellId].StartTime = ballParams.Element.StartTime;
            }
        }

        public void RecordEffectCreating(IModelParams mparams)
        {
            ElementEffectParams effectParams = mparams as ElementEffectParams;
            ElementBase element = effectParams.Element;
            EffectBase effect = effectParams.Effect;
            int cellId = effectParams.CellId;

            Add(new ActionRecord
            {
                Type = ActionType.CreateEffect,
                ElementEffect = effect,
                Element = element,
                CellId = cellId,
                Cells = new List<int> { cellId },
                Duration = effect.CreateDuration,
                StartTime = element.StartTime
            });
            // Later actions on the element wait for the effect to finish appearing.
            element.StartTime += effect.CreateDuration;

            // The element's own cell, not cellId from the params, is the one whose clock is set.
            effectParams.Element.Cell.StartTime = element.StartTime;
        }

        public void RecordEffectDestroying(IModelParams mparams)
        {
            ElementEffectParams effectParams = mparams as ElementEffectParams;
            ElementBase element = effectParams.Element;
            EffectBase effect = effectParams.Effect;
            int cellId = effectParams.CellId;
            ActionType eType = effectParams.ActionEffect;

            Add(new ActionRecord
            {
                Type = ActionType.DestroyEffect,
                ActionEffect = eType,
                ElementEffect = effect,
                Element = element,
                CellId = cellId,
                Cells = new List<int> { cellId },
                Duration = effect.DestroyDuration,
                StartTime = element.StartTime
            });
            // As in RecordEffectCreating, the element and its current cell stay busy for the
            // effect's DestroyDuration.
            element.StartTime += effect.DestroyDuration;

            effectParams.Element.Cell.StartTime = element.StartTime;
        }

        public void RecordElHarvesting(IModelParams mparam)
        {
            ClearElementParams ballParams = mparam as ClearElementParams;
            ElementBase element = ballParams.Element;
            string effect = ballParams.Effect;
            //пузырек не в ячейке кликнуть и он разорвется без анимации
            var increment = effect == "nothing" || element.Cell.Trigger == element;
            // An effect named "nothing", or an element that is its cell's Trigger, is removed with
            // zero duration; otherwise it takes DestroyDuration.
            var duration = !increment ? element.DestroyDuration : 0;

            Add(new ActionRecord
            {
                Type = ActionType.Destroy,
                Element = element,
                AnimationEffect = effect,
                CellId = element.Cell.Id,
                Cells = ballParams.Cells,
                TypeForCells = ActionType.Destroy,
                Duration = duration,
                StartTime = element.StartTime
            });

            float maxTime = element.StartTime + duration;

            // Only linked cells are held busy until the destruction ends; the element's own cell
            // and ballParams.Cells keep their times.
            foreach (var idLink in element.LinkedCells)
            {
                _map[idLink].StartTime = Mathf.Max(_map[idLink].StartTime, maxTime);
            }

            element.StartTime = maxTime;
        }

        public void RecordPreparing(ElementBase element, string effect = "")
        {
            Add(new ActionRecord
            {
                Type = ActionType.Preparing,
                Element = element,
                AnimationEffect = effect,
                CellId = element.Cell.Id,
                Cells = new List<int>
                {
                    element.Cell.Id
                },
                Duration = element.PreparingDuration,
                StartTime = element.StartTime
            });

            // Preparation delays the element and its cell by PreparingDuration, so later actions
            // on either start after it.
            element.StartTime += element.PreparingDuration;

            element.Cell.StartTime = element.StartTime;
        }
    }
}
