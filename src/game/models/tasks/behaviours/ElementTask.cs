/*
 * Tracks a task goal tied to one element id read from its description node. Check accepts an
 * element only when its Id equals that id, and GetSpriteKey reuses the same id. PercentComplete
 * starts from the share of Amount over Value. While that share is below one, it adds partial
 * credit for matching buildings that are damaged but not yet destroyed, using GetLowHpBuilding to
 * pick them in order.
 */
using assets.framework.models.users;
using Assets.game.match3.model.elements;
using Assets.game.match3.model.elements.behaviours.building;
using UniLinq;

namespace Assets.game.models.tasks.behaviours
{
    public class ElementTask:TaskModel {
        public ElementTask(string id, assets.framework.core.repositories.RawNode descrNode, TaskEvent taskEvent, IUser user) : base(id, descrNode, taskEvent, user) {
            // Falls back to an empty string when the description has no "element" entry.
            ElementId=descrNode.GetString("element", string.Empty);
        }

        public string ElementId { get; private set; }

        public override bool Check(ElementBase elementBase) {
            return elementBase != null && elementBase.Id == ElementId;
        }

        public override string GetSpriteKey() {
            return ElementId;
        }

        /// <summary>
        /// Example: Value 4, Amount 2 gives percent 0.5, dest 2 and baseDest 0.5. Two matching
        /// buildings at Hp 30/100 and 80/100 are taken lowest first, adding 0.7 and then 0.2, so
        /// overPercent is 0.9. Percent becomes 0.5 + 0.9 / 2 * 0.5 = 0.725, and the result is 72.
        /// </summary>
        public override int PercentComplete(System.Collections.Generic.List<ElementBase> elements) {
            var percent = (float)Amount / (float)Value;

            if(percent < 1f) {
                var buildingTargets = new System.Collections.Generic.List<BuildingElementBase>();

                foreach(var elementBase in elements) {
                    // Elements that are not buildings become null here, and Check rejects null, so
                    // only buildings with the task's id are collected.
                    var building = elementBase as BuildingElementBase;
                    
                    if(Check(building))
                        buildingTargets.Add(building);
                }
                
                if(buildingTargets.Count > 0) {
                    var overPercent = 0f;
                    var dest = Value - Amount;
                    var baseDest = 1f - percent;

                    // Runs once per unit still missing and takes at most one building per pass.
                    // Buildings beyond dest are ignored, and passes with no building left add no
                    // damage.
                    for(int i = 0; i < dest; i++) {
                        if(buildingTargets.Count > 0) {
                            var building = GetLowHpBuilding(buildingTargets);
                            buildingTargets.Remove(building);
                            // A building's share is its lost health fraction, from 0 at full Hp up
                            // to 1 at zero Hp.
                            overPercent += 1f - (float)building.Hp / (float)building.MaxHp;
                        }
                    }

                    // Averages the damage over the missing units and scales it into the part not
                    // yet done, so the result stays below 100 while percent started below one.
                    percent += overPercent / dest * baseDest;
                }
            }

            // The cast truncates toward zero, so 0.999 reports as 99.
            return (int)(percent * 100f);
        }

        /// <summary>
        /// Starts from the first entry and switches to any non-null target with lower but still
        /// positive Hp. A zero-Hp building is returned only when it is the first entry.
        /// </summary>
        private BuildingElementBase GetLowHpBuilding(System.Collections.Generic.List<BuildingElementBase> buildingTargets) {
            var building = buildingTargets.First();

            foreach(var target in buildingTargets) {
                if(target == null)
                    continue;

                if(building.Hp > target.Hp) {
                    if(target.Hp > 0)
                        building = target;
                }
            }

            return building;
        }
    }
}
