/*
 * A requirement that holds when the user's builder map keyed "0" has at least one construction
 * slot that is bought and unoccupied. It repeats the scan of
 * CurrentConstructions.CheckFreeConstruction on that map.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;
using assets.framework.models.requirement;
using assets.framework.models.users;

namespace Assets.framework.models.map {
    public class CurrentConstructionsRequirement : Requirement {
        public CurrentConstructionsRequirement(RawNode rawNode, IUser user) : base(rawNode, user) {
        }

        public override bool Check() {
            // The user must have a "builder_maps" child of type BuilderMaps, or the cast throws.
            BuilderMaps builderMaps = (BuilderMaps) _user.GetChild("builder_maps");
            BuilderMap builderMap = builderMaps["0"];
            CurrentConstructions currentConstructions = builderMap.CurrentConstructions;
            foreach (KeyValuePair<string, CurrentConstruction> pair in currentConstructions) {
                CurrentConstruction currentConstruction = pair.Value;
                if (currentConstruction.Available) {
                    return true;
                }
            }
            return false;
        }
    }
}
