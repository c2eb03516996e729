/*
 * Match3 task entry that parses no fields of its own. BuildingTargets starts empty and is a
 * public, mutable list that this class never fills.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;
using Assets.game.match3.model.elements.behaviours.building;

namespace Assets.game.modelsView.match3.tasks
{
    public class TaskMatch3View : ModelView
    {
       public List<BuildingElementBase> BuildingTargets = new List<BuildingElementBase>(); 
       public TaskMatch3View(RawNode taskNode) : base(taskNode)
       {
       }
    }
}
