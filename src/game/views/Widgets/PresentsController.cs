/*
 * Drives the present boxes on a friend's spot. Init checks the receive_presents achievement. If
 * neither the achievement nor the first step of its chain is done, it places a construction prefab
 * over the spot and shows the boxes only when the construction is crushed; otherwise it shows them
 * at once. GetPresents animates the boxes shrinking one size at a time. OnHeatUpFriend opens the
 * presents dialog when there are boxes, no construction object exists and no dialog is open.
 */
using Assets.framework.models.quests.triggers;
using assets.framework.models.requirement;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Widgets
{
	public class PresentsController : MonoBehaviour
	{
		private const float OffsetX = 0f;
		private const float OffsetY = 10f;

		private GameObject _constructionObject;
		private Animator _animator;
		private StateManager _stateManager;
		private PresentBoxeTypes _currentType;

		public void Init(StateManager stateManager, PresentBoxeTypes type)
		{
			_animator = GetComponent<Animator>();
			_stateManager = stateManager;
			_currentType = type;
			// The collider stays off so the boxes cannot be clicked before ShowBoxes runs.
			GetComponent<BoxCollider>().enabled = false;

			if (!CheckAchievements())
			{
				ShowConstruction();
				// When the construction is crushed, the boxes appear in whatever type is current
				// at that moment.
				_constructionObject.GetComponent<Builder.UiBuildingConstructionController>().OnCrushedConstruction += OnCrushedConstruction;
				// If a present can be received, the construction plays its out animation and its
				// collider is enabled.
				if (CheckPresents())
					ConstructionOut();
			}
			else
			{
				ShowBoxes(type);
			}
		}

		public void OnHeatUpFriend()
		{
			if (_currentType == PresentBoxeTypes.Empty)
				return;

			// Unity's == also reports a destroyed construction object as null.
			if (_constructionObject == null)
			{
				if (_stateManager.Display.CurrentDialog == null)
					_stateManager.Display.ShowDialog("UIPresents");
			}
		}

		public void ShowBoxes(PresentBoxeTypes type)
		{
			GetComponent<BoxCollider>().enabled = true;
			// Empty has no case, so nothing plays, but the collider has already been enabled.
			switch (type)
			{
				case PresentBoxeTypes.Small:
					_animator.Play("Small In");
					break;
				case PresentBoxeTypes.Medium:
					_animator.Play("Medium In");
					break;
				case PresentBoxeTypes.Large:
					_animator.Play("Large In");
					break;
			}
		}

		public void GetPresents(PresentBoxeTypes type)
		{
			// An unchanged type is ignored, so a transition plays only on a real change.
			if (type == _currentType)
				return;
			_currentType = type;
			// Transitions step down one size: going to Small plays "Medium to Small" and going to
			// Empty plays "Small Out". A change to Large plays nothing.
			switch (type)
			{
				case PresentBoxeTypes.Empty:
					_animator.Play("Small Out");
					break;
				case PresentBoxeTypes.Small:
					_animator.Play("Medium to Small");
					break;
				case PresentBoxeTypes.Medium:
					_animator.Play("Large to Medium");
					break;
			}
		}

		#region Build constructions

		private void ShowConstruction()
		{
			var content = _stateManager.Views.ContentsView["building_construction_prefab_gifts"];
			// The prefab comes from LoadAsset's return value; the callback passed in is empty.
			var prefab = AssetLib.AssetManager.LoadAsset(content.Prefab, content.Path, content.Extension, content.Source, typeof(GameObject), obj => { }) as GameObject;
			_constructionObject = NGUITools.AddChild(gameObject, prefab);
			_constructionObject.transform.localScale = Vector3.one;
			// The construction sits 10 units above the spot's origin at unit scale.
			_constructionObject.transform.localPosition = new Vector3(OffsetX, OffsetY, 0);
			var particles = _constructionObject.GetComponentsInChildren<ParticleSystem>();
			foreach (var particle in particles)
			{
				if (particle != null)
					particle.Stop();
			}
		}

		private void ConstructionOut()
		{
			_constructionObject.GetComponent<Animator>().SetTrigger("Construction_Out");
			_constructionObject.GetComponent<BoxCollider>().enabled = true;
		}

		private bool CheckAchievements()
		{
			if (!_stateManager.Player.Achievements["receive_presents"].IsCompleted())
			{
				// Until the achievement is complete, only the chain's first trigger (key "0")
				// decides; the cast requires a ChainTrigger.
				var trigger = (ChainTrigger)_stateManager.Player.Achievements["receive_presents"].Trigger;
				return trigger.Triggers["0"].IsCompleted();
			}
			return true;
		}

		private bool CheckPresents()
		{
			// Only the first entry of Presents is checked, because the loop returns on its first
			// pass; an empty collection gives false.
			foreach (var present in _stateManager.Player.Presents)
			{
				var andRequirement = present.Value.ReceiveRequirement.GetRequirement<AndRequirement>() as AndRequirement;

				// A requirement that does not resolve to an AndRequirement counts as not
				// receivable.
				return andRequirement != null && andRequirement.Check();
			}
			return false;
		}

		public void OnCrushedConstruction()
		{
			ShowBoxes(_currentType);
		}

		#endregion Build constructions
	}
}
