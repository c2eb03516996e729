/*
 * A building type, meaning a template, that owns the shared Levels child, the size, the purchase
 * requirement and the reward. It also holds a lazily built BuildingCollection as its Model. Init
 * wires Model.OnAddElement, so every building added, whether by CallCreate or otherwise, also
 * becomes a child keyed by its id string. Buy creates a building with empty init data, places it,
 * starts construction of level "0" and then awards the template's reward. Both constructors end in
 * the same Init.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.models.buildings.levels;
using assets.framework.models.requirement;
using assets.framework.models.rewards;
using assets.framework.models.users;
using Assets.framework.models.buildings.levels;

namespace Assets.framework.models.buildings {
	public class BuildingTemplate : LazyModel<BuildingCollection> {
		public BuildingTemplateEvent BuildingTemplateEvent;

		public BuildingTemplate(string id, RawNode descrNode,
								RawNode initNode, BuildingTemplateEvent modelEvent,
								IUser user) : base(id, descrNode, initNode, modelEvent, user) {
			Init(modelEvent);
		}

		public BuildingTemplate(string id, BuildingTemplate template, RawNode initNode, BuildingTemplateEvent modelEvent,
								IUser user) : base(id, template, initNode, modelEvent, user) {
			Init(modelEvent);
		}

		public IList<int> Size { get; private set; }
		public IRequirement Requirement { get; private set; }
		public IReward Reward { get; private set; }
		public Levels Levels { get { return (Levels) GetChild("levels"); } }
        public BuildingTemplate Template { get { return (BuildingTemplate)_template; } }

		private void Init(BuildingTemplateEvent modelEvent) {
			Size = _descrNode.GetIntArray("size");
			Requirement = FactoryManager.Instance.Build<Requirement>(_descrNode.GetNode("requirement", '/'), _user);
			Reward = FactoryManager.Instance.Build<Reward>(_descrNode.GetNode("reward", '/'), _user);
			// Levels are built from the description only, with an empty init node, so they hold no
			// per-user state.
			AddChild("levels", () => new Levels("levels", _descrNode.GetNode("levels", '/'), RawNode.emptyNode, new LevelEvent(), _user));
			BuildingTemplateEvent = modelEvent;
			Model.OnAddElement = OnAddCollectionElement;
		}

		public override void Initialization() {
		}

		private void OnAddCollectionElement(object obj) {
			var building = (Building) obj;
			AddChild(Convert.ToString(building.Id), building, true);
		}

		/// <summary>
		/// Place runs before building.Buy because the buy event payload carries the building's
		/// Cells.
		/// </summary>
		public Building Buy(int newId, List<int> cells) {
			var building = CallCreate(newId);
			building.Place(cells);
			building.Buy();
			Reward.Award();

			return building;
		}

		private Building CallCreate(int newId) {
			// With an empty init node, the new building has no level, no cells, Ts of 0 and is not
			// under construction.
			var building = new Building(Convert.ToString(newId), _descrNode, RawNode.emptyNode, BuildingTemplateEvent.Building, _user, Levels, Size);
			Model.Add(newId, building);
			// Called explicitly after Model.Add so that the new building is also registered as a
			// child of the template.
			Model.OnAddElement(building);
			return building;
		}

		public BuildingCollection GetCollection() {
			return Model;
		}

		protected override BuildingCollection Factory() {
			// Passes the template's Levels and Size so that every building in the collection
			// shares them.
			return new BuildingCollection(_descrNode, _initNode, BuildingTemplateEvent, _user, Levels, Size);
		}
	}
}
