using System.Collections;
using System.Collections.Generic;
using Assets.game.Components;
using UnityEngine;

namespace Assets.game.views.Dialogs
{
	public partial class UiConversationController
	{
		/// <summary>
		/// Plays the phrases "startId", "startId + 1", ... in turn. A phrase with an empty
		/// Skippable passes when its bubble has been shown for DelayEnd seconds; any other value
		/// is a condition ("screen_click" or one sent through CheckPassCondition) that it waits
		/// for. After the last phrase the window hides, unless that phrase stays on screen.
		/// </summary>
		private IEnumerator ShowDialogsChain(int startId)
		{
			for (var phraseId = startId; _dialogData.ConversationPhrases.Exist(phraseId.ToString()); phraseId++)
			{
				_currentPhraseView = _dialogData.ConversationPhrases[phraseId.ToString()];
				_skipCondition = _currentPhraseView.Skippable;
				_stayOnScreen = _currentPhraseView.StayOnScreen;
				// A condition that came before its phrase passes the phrase at once.
				_passThePhrase = _skipCondition != string.Empty && _skipCondition == _delayedSkipCondition;
				_delayedSkipCondition = string.Empty;
				ScreenCollider.enabled = _enableColliderConditions.Contains(_skipCondition);

				if (LeftSpeaker == null && _currentPhraseView.LeftAnimation != string.Empty && _currentPhraseView.LeftAnimation != "Hide")
				{
					yield return StartCoroutine(InstantiateLeftSpeaker(_currentPhraseView.CustomCharacterLeft));
				}
				else if (LeftSpeaker != null && _currentPhraseView.LeftAnimation != string.Empty)
				{
					SetCharacterAnimation(_leftSpeakerAnimator, _currentPhraseView.LeftAnimation);
				}

				if (RightSpeaker == null && _currentPhraseView.RightAnimation != string.Empty && _currentPhraseView.RightAnimation != "Hide")
				{
					yield return StartCoroutine(InstantiateRightSpeaker(_currentPhraseView.CustomCharacterRight));
				}
				else if (RightSpeaker != null && _currentPhraseView.RightAnimation != string.Empty)
				{
					SetCharacterAnimation(_rightSpeakerAnimator, _currentPhraseView.RightAnimation);
				}

				if (!string.IsNullOrEmpty(_currentPhraseView.LeftSoundFX))
				{
					StateManager.SoundManager.PlayFxSound(_currentPhraseView.LeftSoundFX, ChannelType.Left);
				}

				if (!string.IsNullOrEmpty(_currentPhraseView.RightSoundFX))
				{
					StateManager.SoundManager.PlayFxSound(_currentPhraseView.RightSoundFX, ChannelType.Right);
				}

				if (!string.IsNullOrEmpty(_currentPhraseView.TutorialEvent) && OnTutorialEventAction != null)
				{
					OnTutorialEventAction(_currentPhraseView.TutorialEvent);
				}

				if (!string.IsNullOrEmpty(_currentPhraseView.ScreenEvent) && ScreenEventAction != null)
				{
					ScreenEventAction(_currentPhraseView.ScreenEvent);
				}

				// Only the speaking side shows its bubble; a phrase with no side shows none.
				_currentTextBox = _currentPhraseView.SpeakerSide == "right" ? RightTextBox : LeftTextBox;
				(_currentTextBox == LeftTextBox ? RightTextBox : LeftTextBox).Hide();
				if (_currentPhraseView.SpeakerSide == "left" || _currentPhraseView.SpeakerSide == "right")
				{
					List<string> insertStrings = null;
					if (_defaultInsertStringDictionary != null)
					{
						_defaultInsertStringDictionary.TryGetValue(phraseId.ToString(), out insertStrings);
					}

					_currentTextBox.Show(_passThePhrase, _currentPhraseView, false, insertStrings);
				}

				if (_skipCondition == string.Empty)
				{
					while (_currentTextBox.IsPrinting)
					{
						yield return new WaitForEndOfFrame();
					}
				}
				else
				{
					while (!_passThePhrase)
					{
						yield return new WaitForEndOfFrame();
					}
				}

				// A phrase passed by its condition may still be printing; its timer must not run on
				// into the next phrase.
				_currentTextBox.StopShowing();
				_passThePhrase = false;
				yield return new WaitForSeconds(_currentPhraseView.DelayInside);
			}

			_skipCondition = string.Empty;
			if (!_stayOnScreen)
			{
				Hide();
			}
		}
	}
}
