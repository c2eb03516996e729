using System.Collections.Generic;

namespace Assets.game.match3.model
{
    /// <summary>
    /// Валидный обьект источника элементов на поле.
    /// </summary>
    public class ElementSource
    {
        /// <summary>
        /// Карта на которой совершаются действия.
        /// </summary>
        private readonly Match3Map _map;

        /// <summary>
        /// Список возможных элементов на поле.
        /// </summary>
        public readonly Dictionary<string, ElementRecord> Elements = new Dictionary<string, ElementRecord>();

        /// <summary>
        /// Обща шанс появления любого из элементов на поле.
        /// </summary>
        int _totalWeight;

        /// <summary>
        /// Только простые элементы появляются на поле.
        /// </summary>
        int _simpleWeight;

        /// <summary>
        /// Перебалансировка весов генерируемых элементов.
        /// </summary>
        public void RebalanceWeight()
        {
            // Keys are copied first because assigning Elements[type] while enumerating the
            // dictionary would invalidate the enumerator.
            List<string> typeList = new List<string>();
            foreach (string type in Elements.Keys)
                typeList.Add(type);
 
            foreach (string type in typeList)
            {
                ElementRecord record = Elements[type];
                // найти простые элементы
                if (record.IsSimple)
                {
                    // установить самый высокий шанс
                    int prev = record.ChanceWeight;
                    // Simple records are set to 100 whatever their old weight was. Both totals
                    // then shift by the difference, so an old weight of 30 adds 70 to each.
                    record.ChanceWeight = 100;
                    // ElementRecord is a struct, so the changed copy must be written back, or the
                    // change is lost.
                    Elements[type] = record;
                    _totalWeight += record.ChanceWeight - prev;
                    _simpleWeight += record.ChanceWeight - prev;
                }
            }
        }

        /// <summary>
        /// Конструктор объекта.
        /// </summary>
        ///
        ///<param name="map">Карта на которой совершаются действия.</param>
        public ElementSource(Match3Map map)
        {
            _map = map;
        }

        /// <summary>
        /// Добавление нового элемента, может ли имет появиться на поле.
        /// </summary>
        ///
        ///<param name="type">Тип элемента.</param>
        ///<param name="chance">Шанс появления элемента.</param>
        ///<param name="simple">Простой элемент, игнорирует нажатия.</param>
        public void AddElement(string type, int chance, bool simple = true)
        {
            // Re-adding an existing type overwrites its record but still adds chance to the
            // totals, so the old weight is counted twice.
            ElementRecord record = new ElementRecord
                                   {
                                           ChanceWeight = chance,
                                           IsSimple = simple
                                   };
            Elements[type] = record;

            // The totals must always equal the sum of the weights, because the random pick walks
            // the cumulative sums against them.
            _totalWeight += chance;
            if (record.IsSimple)
                _simpleWeight += chance;
        }

        /// <summary>
        /// Добавление веса элементу.
        /// </summary>
        ///
        ///<param name="type">Тип элемента.</param>
        ///<param name="weight">Дополнительный шанс от бустов/уровней/активностей.</param>
        public void AddWeight(string type, int weight)
        {
            // Throws KeyNotFoundException if type was never added. A negative weight lowers both
            // totals.
            ElementRecord record = Elements[type];

            int prev = record.ChanceWeight;
            record.ChanceWeight += weight;
            // Struct copy: the dictionary entry is replaced so the new weight takes effect.
            Elements[type] = record;

            _totalWeight += record.ChanceWeight - prev;
            if (record.IsSimple)
                _simpleWeight += record.ChanceWeight - prev;

        }
        /// <summary>
        /// Возвращает только простой элемент на поле.
        /// </summary>
        public string GetRandomSimple()
        {
            //взять число между 0 и общим весом
            int weight = _map.FrameworkRandom.FromRange(_simpleWeight - 1);

            float total = 0;
            foreach (KeyValuePair<string, ElementRecord> pair in Elements)
            {
                ElementRecord record = pair.Value;
                // пропустить сложные элементы
                if (record.IsSimple == false)
                    continue;

                total += record.ChanceWeight;
                // Cumulative pick. With weights 10 and 20, a roll of 0..10 returns the first type
                // and 11..29 returns the second. Because the test is >=, the first simple type
                // wins ties at the boundary.
                if (total >= weight)
                    return pair.Key;
            }
            // Reached only when no simple type exists or the roll is above the simple total;
            // callers get an empty type string.
            return string.Empty;
        }

        /// <summary>
        /// возвращает тип случайного элемента на поле
        /// </summary>
        /// <returns></returns>
        public string GetRandomElement()
        {
            //взять число между 0 и общим весом
            int weight = _map.FrameworkRandom.FromRange(_totalWeight - 1);

            float total = 0;
            foreach (KeyValuePair<string, ElementRecord> pair in Elements)
            {
                ElementRecord record = pair.Value;
                total += record.ChanceWeight;
                // Same cumulative walk over all types. Order follows dictionary enumeration order,
                // not insertion order by contract.
                if (total >= weight)
                    return pair.Key;
            }
            return string.Empty;
        }

        /// <summary>
        /// Возвращает полный список всех сгенерированных элементов на поле.
        /// </summary>
        public IEnumerable<string> GetAllTypes()
        {
            // Live key view: it reflects later AddElement calls and must not be enumerated while
            // Elements is being modified.
            return Elements.Keys;
        }

        /// <summary>
        /// Элемент, который может появиться на поле.
        /// </summary>
        public struct ElementRecord
        {
            /// <summary>
            /// Шанс появления элемента + модификаторы
            /// </summary>
            public int ChanceWeight;

            /// <summary>
            /// Простой элеменет, при нажатии не меняет свои свойства
            /// </summary>
            public bool IsSimple;
        }
    }
}
