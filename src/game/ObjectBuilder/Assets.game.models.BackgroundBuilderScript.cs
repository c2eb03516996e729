/*
 * Builds the base object under the Placer, then resizes the UIWidget of each created object to the
 * Placer's widget size. Objects from earlier builds that were not cleared are resized too.
 */
namespace Assets.game.ObjectBuilder
{
    using UnityEngine;

    public class BackgroundBuilderScript : ObjectBuilderScript
    {
        public override void BuildObjects()
        {
            base.BuildObjects();

            foreach (var obj in this.CreatedObjects)
            {
                Vector2 localSize = this.Placer.GetComponent<UIWidget>().localSize;
                obj.GetComponent<UIWidget>().SetDimensions((int)localSize.x, (int)localSize.y);
            }
        }
    }
}
