using System.Collections.Generic;
using Assets.game.match3.model.boosters;
using Assets.game.match3.model.elements;
using Assets.game.match3.model.elements.InteractionVariants;

namespace Assets.game.match3.model
{
    /// <summary>
    /// One recorded step of board play (move, hit, effect, booster use) with the cells, timing and
    /// FX needed to replay it later.
    /// </summary>
    public class ActionRecord
    {
        /// <summary>
        /// Тип действия
        /// </summary>
        public ActionType Type;
        /// <summary>
        /// Action type applied to the listed cells; it is kept apart from Type, so a record can
        /// describe one action and apply another to its cells.
        /// </summary>
        public ActionType TypeForCells;
        /// <summary>
        /// Тип действия на клетке
        /// </summary>
        public ActionType ActionEffect = ActionType.None;
        /// <summary>
        /// Направление перемещения для элемента
        /// </summary>
        public LinkDirection LinkDirection;
        /// <summary>
        /// Ячейки, которые выступают в роли объекта действия
        /// </summary>
        public List<int> Cells = new List<int>();
        /// <summary>
        /// Базовый объект
        /// </summary>
        public ElementBase Element;
        /// <summary>
        /// Базовый эффект
        /// </summary>
        public EffectBase ElementEffect;
        /// <summary>
        /// Booster that caused this action, if there is one; the copy constructor passes on the
        /// same reference.
        /// </summary>
        public BoosterMatch3 Booster;
        /// <summary>
        /// Храним взаимодействие, чтобы потом вызвать событие
        /// </summary>
        public InteractionBase Interaction;
        /// <summary>
        /// Урон
        /// </summary>
        public int Damage;
        /// <summary>
        /// Критический урон
        /// </summary>
        public int CritDamage;
        /// <summary>
        /// Ячейка действия
        /// </summary>
        public int CellId;
        /// <summary>
        /// Ячейка, куда перемещают
        /// </summary>
        public int MoveToId;
        /// <summary>
        /// Ячейка, откуда перемещают
        /// </summary>
        public int MoveFromId;
        /// <summary>
        /// Ячейка, куда перемещают
        /// по которой нужно пройтись последней итерацией
        /// </summary>
        public int EndIteration;
        /// <summary>
        /// Флаг и есть последним действием
        /// </summary>
        public bool LastMove;
        /// <summary>
        /// Флаг - действие создает элемент
        /// </summary>
        public bool FromCreater;
        /// <summary>
        /// Флаг - спец-ход
        /// </summary>
        public bool SpecialMove;
        /// <summary>
        /// Длительность
        /// </summary>
        public float Duration;
        /// <summary>
        /// Время старта
        /// </summary>
        public float StartTime;
        /// <summary>
        /// FX-запись
        /// </summary>
        public string AnimationEffect;
        /// <summary>
        /// Скрывать ФХ от юзера
        /// </summary>
        public bool HideFx;

        /// <summary>
        /// Leaves ActionEffect as None and Cells as a new empty list; every other field keeps its
        /// default value.
        /// </summary>
        public ActionRecord()
        {
        }

        /// <summary>
        /// Дубликат протокола
        /// </summary>
        /// <param name="record"></param>
        public ActionRecord(ActionRecord record)
        {
            // Copies every field except the mutable lists by value. Cells is shared, not cloned,
            // so adding to the copy's Cells also changes the source record's list.
            Type = record.Type;
            TypeForCells = record.TypeForCells;
            ActionEffect = record.ActionEffect;
            LinkDirection = record.LinkDirection;
            Element = record.Element;
            ElementEffect = record.ElementEffect;
            Cells = record.Cells;
            Booster = record.Booster;
            Interaction = record.Interaction;
            Damage = record.Damage;
            CritDamage = record.CritDamage;
            CellId = record.CellId;
            MoveToId = record.MoveToId;
            MoveFromId = record.MoveFromId;
            EndIteration = record.EndIteration;
            LastMove = record.LastMove;
            FromCreater = record.FromCreater;
            SpecialMove = record.SpecialMove;
            HideFx = record.HideFx;
            Duration = record.Duration;
            StartTime = record.StartTime;
            AnimationEffect = record.AnimationEffect;
        }
    }
}
