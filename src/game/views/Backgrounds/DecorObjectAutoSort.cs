/*
 * Sets a decor sprite's sorting order from its height on the field, so sprites placed lower draw
 * in front of those placed higher.
 */
using UnityEngine;

namespace Assets.game.views.Backgrounds
{
    public class DecorObjectAutoSort : MonoBehaviour 
    {
        
        private const float YOffset = -90f;
        private const float CellSortSteps = 200f;
        private const float CellSize = 140f;
        
        private const float CenterFieldSort = 700f;
        private const float AdditionalOffset = 0.5f;

        void Start()
        {
            var spriteRenderer = GetComponent<SpriteRenderer>();
            if (spriteRenderer == null)
            {
                return;
            }
            // Example: y 50 with sprite height 100 gives top 50 + 90 - 50 = 90. Then 90 / 140 *
            // 200 ≈ 128.57, and 700 - 128.57 + 100 ≈ 671.43.
            var top = transform.localPosition.y - YOffset - spriteRenderer.sprite.bounds.size.y / 2;
            float textSortValue = CenterFieldSort - top / CellSize * CellSortSteps + 100;
                
            // The cast truncates toward zero, so the example gets order 671.
            spriteRenderer.sortingOrder = (int)textSortValue;
        }
    }   
}
