/*
 * Unity component that queues mini tutorials whose quests are complete but not yet viewed, and
 * plays them one at a time on the main screen. Init must run first; it starts the "mini_tutorials"
 * scenario and scans the player's mini-tutorial quests, queuing or replaying completed ones and
 * subscribing to the rest. A coroutine waits for the main tutorial director and any open dialogs,
 * then runs each queued tutorial. ActionMade advances the current tutorial when an action name
 * matches its start or finish condition. OnDestroy stops the coroutine, detaches handlers and
 * hides any conversation.
 */
using assets.framework.core.events;
using Assets.framework.models.quests;
using Assets.game.logger;
using Assets.game.stateManager;
using Assets.game.stateManager.display;
using Assets.game.views;
using Assets.game.views.Buttons;
using Assets.game.views.Dialogs;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.game.modelsView.tutorials
{
	public class MiniTutorialManager : MonoBehaviour
	{
		StateManager _stateManager;

		MiniTutorialsView _tutorialsView;

		UiMainScreenView _mainScreenView;
		UiConversationController _conversationController;
		/// <summary>
		/// Pending tutorials; index 0 is the one running, and it is removed only after it finishes.
		/// </summary>
		List<MiniTutorialView> _tutorialsStack;

		MiniTutorialView _currentTutorialView;
		bool _currentTutorialStarted = false;
		bool _currentTutorialFinished = false;

		public void Init(StateManager stateManager)
		{
			_stateManager = stateManager;

			// Init requires the current screen to be a UiMainScreenView; with any other screen the
			// cast yields null and the next line fails.
			_mainScreenView = _stateManager.Display.CurrentScreen as UiMainScreenView;
			_mainScreenView.InitScenario("mini_tutorials");
			_mainScreenView.ScenarioPlayer.PlayStep("0");

			_tutorialsView = _stateManager.Views.MiniTutorialsView;

			CheckAvailableTutorials();
		}
		
		void CheckAvailableTutorials()
		{
			_tutorialsStack = new List<MiniTutorialView>();

			foreach(var key in _stateManager.Player.MiniTutorials.GetKeys())
			{
                Quest tutorial = _stateManager.Player.MiniTutorials[key];
				if(tutorial.IsCompleted())
				{
					// The player setting keyed by the quest id records whether the tutorial was
					// viewed. An already viewed tutorial only replays its scenario step instead of
					// being queued again.
					bool miniTutorialViewed = _stateManager.Player.Settings.GetBool(key, false);
					if (!miniTutorialViewed)
					{
                        _tutorialsStack.Add(_tutorialsView[key]);
					} else {
                        _mainScreenView.ScenarioPlayer.PlayStep(_tutorialsView[key].ScenarioStep);
					}
				}else
				{
					// Incomplete quests are watched, so a quest completed later still reaches the
					// queue through OnTutorialAvailable.
					tutorial.Event.Attach(_stateManager.Player.MiniTutorials.QuestEvent.TriggerEvent.complete,
						OnTutorialAvailable, "*MiniTutorialDirector -> CheckAvailableTutorials");
				}
			}

			if (_tutorialsStack.Count > 0)
				RunAvailableTutorials();
		}
		
		void OnTutorialAvailable(CoreParams cp, IModelParams param)
		{
            GameLogger.Log("OnMiniTutorialAvailable ");
            Quest quest = cp.stack.Get<Quest>();
            GameLogger.Log("MiniTutorial: " + quest.Id);

			// The handler detaches itself, so it runs at most once per quest.
			quest.Event.Detach(quest.QuestEvent.TriggerEvent.complete, OnTutorialAvailable);

            bool miniTutorialViewed = _stateManager.Player.Settings.GetBool(quest.Id, false);
			if (!miniTutorialViewed)
			{
                _tutorialsStack.Add(_tutorialsView[quest.Id]);
				// A count of 1 means the queue was empty just before, so no coroutine is draining
				// it; with more entries, the running loop picks up the new one by itself.
				if (_tutorialsStack.Count == 1)
				{
					RunAvailableTutorials();
				}
			}
		}

		void RunAvailableTutorials()
		{
			StartCoroutine(RunTutorialCoroutine());
		}

		IEnumerator RunTutorialCoroutine()
		{
			// Polls every 0.5 s while the main tutorial director is enabled, so mini tutorials
			// never start during it.
			while (_stateManager.TutorialDirector.IsEnabled)
				yield return new WaitForSeconds(0.5f);

			while (_tutorialsStack != null && _tutorialsStack.Count != 0)
			{
				_currentTutorialView = _tutorialsStack[0];
				if (!_currentTutorialView.InstantStart)
				{
					// Clearing the current view while waiting makes ActionMade ignore start
					// actions until no conversation or dialog is open; the head of the queue is
					// then taken again.
					_currentTutorialView = null;
					_currentTutorialStarted = false;

					//waiting for dialog exit
					yield return new WaitForSeconds(0.5f);
					while (_stateManager.Display.CurrentConversationController != null || _stateManager.Display.CurrentDialog != null)
					{
						yield return new WaitForSeconds(0.5f);
					}

					_currentTutorialView = _tutorialsStack[0];
				}

				// Both flags are reset here because the previous tutorial left them set.
				_currentTutorialFinished = false;
				_currentTutorialStarted = false;

				//start tutorial
				if (!string.IsNullOrEmpty(_currentTutorialView.TalkDialog))
				{
					_conversationController = _stateManager.Display.ShowConversation("UIConversations", new Dictionary<string, object> { { "conversationId", _currentTutorialView.TalkDialog } }, null, null);
					// Actions reported by the conversation are routed into ActionMade, which is
					// how conditions named in the dialog are met.
					_conversationController.OnTutorialEventAction += ActionMade;
				}

				if (string.IsNullOrEmpty(_currentTutorialView.StartedCondition))
				{
					// An empty start condition counts as met at once: the tutorial is marked
					// viewed, its step plays and its button is marked.
					CurrentTutorialStarted();
				}

				if (string.IsNullOrEmpty(_currentTutorialView.FinishedCondition))
				{
					// An empty finish condition ends the tutorial at once, whether or not it has
					// started, so the wait loop below falls straight through.
					FinishCurrentTutorial();
				}

				while (!_currentTutorialFinished)
				{
					yield return new WaitForSeconds(0.5f);
				}

				// The tutorial is removed only after it finishes, which keeps HasActiveTutorial
				// true while it runs; the loop then moves on to the new head.
				_tutorialsStack.Remove(_currentTutorialView);
			}

			yield break;
		}

		public void ActionMade(string actionName)
		{
			// Actions that arrive while the queue is empty are ignored.
			if (_tutorialsStack.Count > 0)
			{
				if (IsStarted())
				{
					if (_currentTutorialView.UnmarkButton == actionName)
					{
						// As in CurrentTutorialStarted, a missing button is skipped.
						GameObject linkedButton = _mainScreenView.ScenarioPlayer.GetLinkedButton(_currentTutorialView.LinkedButton);
						if (linkedButton != null)
							linkedButton.GetComponentInChildren<UiButtonController>().UnmarkButton();
					}

					if (_currentTutorialView.FinishedCondition == actionName && !IsFinished())
					{
						FinishCurrentTutorial();
					}
				}else
				{
					// Before the start, only the start condition is checked, so a finish action
					// that arrives early is not remembered.
					if (_currentTutorialView != null && _currentTutorialView.StartedCondition == actionName)
					{
						CurrentTutorialStarted();
					}
				}
			}
		}

		public bool HasActiveTutorial()
		{
			return _tutorialsStack.Count > 0;
		}

		bool IsStarted()
		{
			return _currentTutorialStarted;
		}

		void CurrentTutorialStarted()
		{
			_currentTutorialStarted = true;
			// The tutorial is marked as viewed when it starts, not when it finishes, so a tutorial
			// interrupted after starting is not queued again on the next Init.
			_stateManager.Player.Settings.SetValue(_currentTutorialView.Id, true);

			_mainScreenView.ScenarioPlayer.PlayStep(_currentTutorialView.ScenarioStep);

			GameObject obj = _mainScreenView.ScenarioPlayer.GetLinkedButton(_currentTutorialView.LinkedButton);
			if (obj != null)
			{
				obj.GetComponentInChildren<UiButtonController>().MarkButton(-90, 56, 0, true);
			}
		}

		bool IsFinished()
		{
			return _currentTutorialFinished;
		}

		void FinishCurrentTutorial()
		{
			_currentTutorialFinished = true;
		}

		void OnDestroy()
		{
			StopAllCoroutines();

            //UNSUBSCRIBE FROM EVENTS
            foreach (var key in _stateManager.Player.MiniTutorials.GetKeys())
            {
                Quest quest = _stateManager.Player.MiniTutorials[key];
                // Completed quests have already detached their handler in OnTutorialAvailable, so
                // only incomplete ones are detached here.
                if (!quest.IsCompleted())
                {
                    quest.Event.Detach(quest.Trigger.TriggerEvent.complete, OnTutorialAvailable);
                }
            }

			// Hides a conversation opened by a tutorial so it does not outlive this component.
			if (_conversationController != null)
				_conversationController.Hide();
		}
	}
}
