using System.Collections.Generic;

using UnityEngine;

namespace Assets.game.views.Field.ElementControllers
{
    /// <summary>
    /// Контроллер скина элемента
    /// </summary>
    public class ElementSkinController : MonoBehaviour
    {
        /// <summary>
        /// Набор возможных состояний
        /// </summary>
        public List<Sprite> Items;

        /// <summary>
        /// Спрайт, к которому применяется скин
        /// </summary>
        public SpriteRenderer TargetItem;

        /// <summary>
        /// Применение случайного скина
        /// </summary>
        public void RandomizeSkin()
        {
            // With no skins the current sprite is kept.
            if (Items == null || Items.Count == 0)
            {
                return;
            }

            Sprite item = Items[Random.Range(0, Items.Count)];
            TargetItem.sprite = item;
        }
    }
}
