/*
 * Keyed collection of building templates that creates each template on demand through
 * PublicFactory from its description and init nodes.
 */
using assets.framework.core.collections;
using assets.framework.core.events;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.framework.models.buildings {
	public class BuildingTemplates : LazyModels<BuildingTemplate> {
		public BuildingTemplates(string key, RawNode descrNode, RawNode initNode, BuildingTemplateEvent buildingTemplateEvent,
								    IUser user) : base(key, descrNode, initNode, buildingTemplateEvent, user) {
			BuildingTemplateEvent = buildingTemplateEvent;
		}

		public BuildingTemplateEvent BuildingTemplateEvent { get; private set; }

		public override BuildingTemplate PublicFactory(string key, RawNode descrNode, RawNode initNode, IModelEvent modelEvent, IUser user) {
			// Casts the generic event back to the BuildingTemplateEvent this collection holds, so
			// every template receives the same template event.
			return new BuildingTemplate(key, descrNode, initNode, (BuildingTemplateEvent) modelEvent, user);
		}
	}
}
