/*
 * Stores the state manager, task element model and a fixed 0.4 destroy time for a cell's task
 * object, and destroys that object when DoDestroy is called.
 */
using Assets.game.match3.model.elements.behaviours.trigger;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Field
{
	public class CellTaskView : MonoBehaviour
	{
		public float DestroyTime { get; private set; }

		public StateManager StateManager { get; private set; }

		public TaskElementBase Model { get; private set; }

		private Animator _animator;

		public void Init(StateManager sm, TaskElementBase model)
		{
			DestroyTime = 0.4f;
			StateManager = sm;
			Model = model;

			_animator = GetComponent<Animator>();
		}

		public void DoDestroy()
		{
			Destroy(gameObject);
		}
	}
}
