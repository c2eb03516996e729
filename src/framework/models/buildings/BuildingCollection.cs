/*
 * Builds the Building instances of one template from the stored init data. Each building shares
 * the template's description node, level set, size and the template event's building sub-event.
 */
using System.Collections.Generic;
using assets.framework.core.collections;
using assets.framework.core.repositories;
using assets.framework.models.buildings.levels;
using assets.framework.models.users;

namespace Assets.framework.models.buildings {
	public class BuildingCollection : InstancesCollection {

		private readonly BuildingTemplateEvent _modelEvent;
		private readonly IUser _user;
		private readonly RawNode _descrNode;
		private readonly Levels _levels;
		private readonly IList<int> _size;

		public BuildingCollection(RawNode descrNode, RawNode initNode,
									BuildingTemplateEvent modelEvent, IUser user,
									Levels levels, IList<int> size) : base(initNode) {

			_descrNode = descrNode;
			_modelEvent = modelEvent;
			_user = user;
			_levels = levels;
			_size = size;
			// The fields are assigned first because Factory reads them to build each Building.
			Initialization();
		}

		protected override object Factory(string id, RawNode initData) {
			// All buildings receive the same BuildingEvent object, so a listener on it hears every
			// building of this template.
			return new Building(id, _descrNode, initData, _modelEvent.Building, _user, _levels, _size);
		}
	}
}
