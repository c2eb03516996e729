using System;
using System.Collections;
using System.Collections.Generic;
using Assets.game.Components;
using Assets.game.modelsView.conversations;
using UniLinq;
using UnityEngine;

namespace Assets.game.views.Dialogs
{
	public partial class UiConversationController : UiView
	{
		private UIDynamicTextBox _currentTextBox;

		public UIDynamicTextBox LeftTextBox;

		public UIDynamicTextBox RightTextBox;

		public GameObject LeftTotemPlacer;

		public GameObject RightTotemPlacer;

		public BoxCollider ScreenCollider;
		public Action OnShowAction;
		public Action<string> OnTutorialEventAction;
		public string ConversationId { get; private set; }

		public GameObject LeftSpeaker { get; private set; }
		public GameObject RightSpeaker { get; private set; }

		private bool _passThePhrase;
		private bool _randomDialogsShow;
		private bool _randomDialogsPause;
		private bool _stayOnScreen;
		private bool _isHiding;
		private string _skipCondition = string.Empty;
		private string _delayedSkipCondition = string.Empty;
		private readonly List<string> _enableColliderConditions = new List<string> { "screen_click", string.Empty };
		private Animator _leftSpeakerAnimator;
		private Animator _rightSpeakerAnimator;
		private readonly List<string> _characterAnimationTriggers = new List<string> { "Default", "Happy", "Insulted", "Surprised", "Bored", "Determined", "Appear" };

		private Dictionary<string, List<ConversationPhraseView>> _randomCatPhrasesLeft;
		private Dictionary<string, List<ConversationPhraseView>> _randomCatPhrasesRight;
		private List<ConversationPhraseView> _leftSpeakerPhrases;
		private List<ConversationPhraseView> _rightSpeakerPhrases;
		private ConversationPhraseView _lastUsedPhraseLeft;
		private ConversationPhraseView _lastUsedPhraseRight;
		private ConversationPhraseView _currentPhraseView;
		private GameObject _leftSpeakerRoot;
		private GameObject _rightSpeakerRoot;
		private ConversationsPhrasesView _dialogData;
		private Dictionary<string, List<string>> _defaultInsertStringDictionary;
		private string _currentCategory = string.Empty;

		protected override void Init()
		{
			// Param must hold "conversationId"; the lookup below has no guard, so an unknown id
			// fails here before anything is shown.
			ConversationId = (string)Param["conversationId"];
			_dialogData = StateManager.Views.ConversationsView[ConversationId];

			if (Param.ContainsKey("defaultInsertStringDictionary"))
			{
				_defaultInsertStringDictionary = (Dictionary<string, List<string>>)Param["defaultInsertStringDictionary"];
			}

			// Subscribed for the life of the window and removed only in DestroyWindow; calling it
			// once now applies the layout for the current orientation.
			ScreenInfo.OnOrientationChange += OnOrientationChange;
			OnOrientationChange();

			if (OnShowAction != null)
			{
				OnShowAction();
			}

			// Only the presence of "randomDialog" is checked, not its value. Random mode runs an
			// endless chatter loop; otherwise a scripted chain starts at "startId".
			if (Param.ContainsKey("randomDialog"))
			{
				if (Param.ContainsKey("randomDialogCategories"))
				{
					_randomCatPhrasesLeft = new Dictionary<string, List<ConversationPhraseView>>();
					_randomCatPhrasesRight = new Dictionary<string, List<ConversationPhraseView>>();
					List<string> categories = Param["randomDialogCategories"] as List<string>;
					foreach (string category in categories)
					{
						if (!_randomCatPhrasesLeft.ContainsKey(category))
						{
							_randomCatPhrasesLeft[category] = new List<ConversationPhraseView>();
						}

						if (!_randomCatPhrasesRight.ContainsKey(category))
						{
							_randomCatPhrasesRight[category] = new List<ConversationPhraseView>();
						}

						// A phrase joins a category when its localization key contains the
						// category text, so one phrase can land in several categories whose names
						// overlap.
						foreach (KeyValuePair<string, ConversationPhraseView> phrase in _dialogData.ConversationPhrases)
						{
							if (phrase.Value.LocalizationKey.Contains(category))
							{
								// Phrases whose side is neither "left" nor "right" are never
								// picked in random mode.
								if (phrase.Value.SpeakerSide == "left")
								{
									_randomCatPhrasesLeft[category].Add(phrase.Value);
								}

								if (phrase.Value.SpeakerSide == "right")
								{
									_randomCatPhrasesRight[category].Add(phrase.Value);
								}
							}
						}
					}
				}
				else
				{
					_leftSpeakerPhrases = new List<ConversationPhraseView>();
					_rightSpeakerPhrases = new List<ConversationPhraseView>();
					foreach (KeyValuePair<string, ConversationPhraseView> phrase in _dialogData.ConversationPhrases)
					{
						if (phrase.Value.SpeakerSide == "left")
						{
							_leftSpeakerPhrases.Add(phrase.Value);
						}

						if (phrase.Value.SpeakerSide == "right")
						{
							_rightSpeakerPhrases.Add(phrase.Value);
						}
					}
				}

				// Instantiating right and left characters
				if (Param.ContainsKey("rightSpeaker") && (bool)Param["rightSpeaker"])
				{
					StartCoroutine(InstantiateRightSpeaker(string.Empty));
				}

				if (Param.ContainsKey("leftSpeaker") && (bool)Param["leftSpeaker"])
				{
					StartCoroutine(InstantiateLeftSpeaker(string.Empty));
				}

				// Random chatter never waits for a click, so the full-screen collider is turned
				// off.
				ScreenCollider.enabled = false;
				_randomDialogsShow = true;
				StartCoroutine(ShowRandomDialogs());
			}
			else
			{
				int startId = 0;
				if (Param.ContainsKey("startId"))
				{
					startId = (int)Param["startId"];
				}

				ShowDialogs(startId);
			}
		}

		private void OnOrientationChange()
		{
			// Only mobile layouts move the bubbles: in portrait they sit higher (y 180 instead of
			// 58) and tilt toward each other, +12 degrees on the left and -12 on the right.
			if (!ScreenInfo.IsMobile) { return; }
			Vector3 textBoxPosition = LeftTextBox.transform.localPosition;
			textBoxPosition.y = ScreenInfo.IsHorizontal ? 58 : 180;
			LeftTextBox.transform.localPosition = textBoxPosition;
			Quaternion textBoxRotation = LeftTextBox.transform.localRotation;
			Vector3 textBoxRotationEuler = textBoxRotation.eulerAngles;
			textBoxRotationEuler.z = ScreenInfo.IsHorizontal ? 0 : 12;
			LeftTextBox.transform.localRotation = Quaternion.Euler(textBoxRotationEuler);

			textBoxPosition = RightTextBox.transform.localPosition;
			textBoxPosition.y = ScreenInfo.IsHorizontal ? 58 : 180;
			RightTextBox.transform.localPosition = textBoxPosition;
			textBoxRotationEuler = RightTextBox.transform.localRotation.eulerAngles;
			textBoxRotationEuler.z = ScreenInfo.IsHorizontal ? 0 : -12;
			RightTextBox.transform.localRotation = Quaternion.Euler(textBoxRotationEuler);
		}

		public IEnumerator InstantiateLeftSpeaker(string customCharacterPrefab)
		{
			string characterPrefab = _dialogData.LeftSpeakerPrefab;
			if (!string.IsNullOrEmpty(customCharacterPrefab))
			{
				characterPrefab = customCharacterPrefab;
			}

			// An empty prefab name on both the data and the argument leaves the speaker null, and
			// every later step that checks the speaker skips that side.
			if (!string.IsNullOrEmpty(characterPrefab))
			{
				var leftSpeakerView = StateManager.Views.ContentsView[characterPrefab];
				var leftCharacterPrefab = Assets.AssetLib.AssetManager.LoadAsset(leftSpeakerView.Prefab, leftSpeakerView.Path, leftSpeakerView.Extension, leftSpeakerView.Source, typeof(GameObject), prefab => { }, false) as GameObject;
				LeftSpeaker = Instantiate(leftCharacterPrefab, Vector3.zero, Quaternion.identity) as GameObject;
				LeftSpeaker.transform.parent = LeftTotemPlacer.transform;
				LeftSpeaker.transform.localPosition = Vector3.zero;
				LeftSpeaker.transform.localScale = Vector3.one;
				_leftSpeakerAnimator = LeftSpeaker.GetComponent<Animator>();
				_leftSpeakerRoot = LeftSpeaker.transform.FindChild("Root").gameObject;
				// Root stays hidden until the frame ends so the "Appear" trigger is set before the
				// model is first drawn.
				_leftSpeakerRoot.SetActive(false);
				SetCharacterAnimation(_leftSpeakerAnimator, "Appear");
				StateManager.SoundManager.PlayFxSound("appear_character", ChannelType.Left);

				yield return new WaitForEndOfFrame();
				_leftSpeakerRoot.SetActive(true);
			}

			yield break;
		}

		public IEnumerator InstantiateRightSpeaker(string customCharacterPrefab)
		{
			string characterPrefab = _dialogData.RightSpeakerPrefab;
			if (!string.IsNullOrEmpty(customCharacterPrefab))
			{
				characterPrefab = customCharacterPrefab;
			}

			if (!string.IsNullOrEmpty(characterPrefab))
			{
				var rightSpeakerView = StateManager.Views.ContentsView[characterPrefab];
				var rightCharacterPrefab = Assets.AssetLib.AssetManager.LoadAsset(rightSpeakerView.Prefab, rightSpeakerView.Path, rightSpeakerView.Extension, rightSpeakerView.Source, typeof(GameObject), prefab => { }, false) as GameObject;
				RightSpeaker = Instantiate(rightCharacterPrefab, Vector3.zero, Quaternion.identity) as GameObject;
				RightSpeaker.transform.parent = RightTotemPlacer.transform;
				RightSpeaker.transform.localPosition = Vector3.zero;
				RightSpeaker.transform.localScale = Vector3.one;
				// Turned 180 degrees around Y so the right character faces the left one.
				RightSpeaker.transform.localRotation = Quaternion.AngleAxis(180, new Vector3(0, 1, 0));
				_rightSpeakerAnimator = RightSpeaker.GetComponent<Animator>();
				_rightSpeakerRoot = RightSpeaker.transform.FindChild("Root").gameObject;
				_rightSpeakerRoot.SetActive(false);
				SetCharacterAnimation(_rightSpeakerAnimator, "Appear");
				StateManager.SoundManager.PlayFxSound("appear_character", ChannelType.Right);

				yield return new WaitForEndOfFrame();
				_rightSpeakerRoot.SetActive(true);
			}

			yield break;
		}

		public void SetPhrasesCategory(string newCategory)
		{
			_currentCategory = newCategory;
		}

		private void ShowDialogs(int startId = 0)
		{
			StartCoroutine(ShowDialogsChain(startId));
		}

		public void OnClick()
		{
			// Clicks are ignored while a phrase is sending a present speaker off with "Hide".
			if (_currentPhraseView.RightAnimation == "Hide" && (RightSpeaker != null))
			{
				return;
			}

			if (_currentPhraseView.LeftAnimation == "Hide" && (LeftSpeaker != null))
			{
				return;
			}

			if (_skipCondition == "screen_click")
			{
				_passThePhrase = true;
			}
		}

		/// <summary>
		/// A condition that does not match the current phrase is stored as delayed, so it can pass
		/// a later phrase that waits for it.
		/// </summary>
		public void CheckPassCondition(string condition)
		{
			if (_skipCondition == condition)
			{
				_passThePhrase = true;
			}
			else
			{
				_delayedSkipCondition = condition;
			}
		}

		public void SetRandomDialogsPause(bool paused)
		{
			_randomDialogsPause = paused;
		}

		private IEnumerator ShowRandomDialogs()
		{
			// Gives the speakers, started in the same frame, time to play "Appear" before the
			// first bubble.
			yield return new WaitForSeconds(1f);

			while (_randomDialogsShow)
			{
				bool leftSpeaker = true;
				_currentTextBox = LeftTextBox;

				// Range(0, 100) > 50 gives 49 of 100 values, so the right side speaks slightly
				// less often; with only the right speaker present the right box is used.
				if (RightSpeaker != null && (LeftSpeaker == null || UnityEngine.Random.Range(0, 100) > 50))
				{
					leftSpeaker = false;
				}

				if (!leftSpeaker)
				{
					_currentTextBox = RightTextBox;
				}

				List<ConversationPhraseView> phrases;
				if (_randomCatPhrasesLeft == null)
				{
					if (leftSpeaker)
					{
						phrases = new List<ConversationPhraseView>(_leftSpeakerPhrases);
					}
					else
					{
						phrases = new List<ConversationPhraseView>(_rightSpeakerPhrases);
					}
				}
				else
				{
					// With no category set, the first key of the dictionary is used; its order is
					// not guaranteed.
					if (_currentCategory == string.Empty)
					{
						foreach (string catKey in _randomCatPhrasesLeft.Keys)
						{
							_currentCategory = catKey;
							break;
						}
					}

					if (leftSpeaker)
					{
						phrases = _randomCatPhrasesLeft[_currentCategory].ToList();
					}
					else
					{
						phrases = _randomCatPhrasesRight[_currentCategory].ToList();
					}
				}

				// Drops the phrase this side said last so it is not repeated twice in a row; a
				// side with only one phrase then gets an empty list.
				if (leftSpeaker && _lastUsedPhraseLeft != null && phrases.Contains(_lastUsedPhraseLeft))
				{
					phrases.Remove(_lastUsedPhraseLeft);
				}

				if (!leftSpeaker && _lastUsedPhraseRight != null && phrases.Contains(_lastUsedPhraseRight))
				{
					phrases.Remove(_lastUsedPhraseRight);
				}

				// No usable phrase: wait 2 seconds and roll again instead of looping in the same
				// frame.
				if (phrases.Count == 0)
				{
					yield return new WaitForSeconds(2f);
					continue;
				}

				_currentPhraseView = phrases[UnityEngine.Random.Range(0, phrases.Count)];
				if (leftSpeaker)
				{
					_lastUsedPhraseLeft = _currentPhraseView;
				}
				else
				{
					_lastUsedPhraseRight = _currentPhraseView;
				}

				// Animation, sound and hiding the other bubble happen only when the phrase has an
				// animation for the speaking side.
				if (leftSpeaker && _currentPhraseView.LeftAnimation != string.Empty)
				{
					SetCharacterAnimation(_leftSpeakerAnimator, _currentPhraseView.LeftAnimation);
					if (!string.IsNullOrEmpty(_currentPhraseView.LeftSoundFX))
					{
						StateManager.SoundManager.PlayFxSound(_currentPhraseView.LeftSoundFX, ChannelType.Left);
					}

					RightTextBox.Hide();
				}

				if (!leftSpeaker && _currentPhraseView.RightAnimation != string.Empty)
				{
					SetCharacterAnimation(_rightSpeakerAnimator, _currentPhraseView.RightAnimation);
					if (!string.IsNullOrEmpty(_currentPhraseView.RightSoundFX))
					{
						StateManager.SoundManager.PlayFxSound(_currentPhraseView.RightSoundFX, ChannelType.Right);
					}
					LeftTextBox.Hide();
				}

				_currentTextBox.Show(false, _currentPhraseView, true, null);

				while (_currentTextBox.IsPrinting && !_randomDialogsPause)
				{
					yield return new WaitForEndOfFrame();
				}

				// A pause hides the bubble at once, even mid-print, and the loop then waits until
				// the pause ends.
				if (_randomDialogsPause)
				{
					_currentTextBox.Hide();
				}

				while (_randomDialogsPause)
				{
					yield return new WaitForEndOfFrame();
				}

				// The 5 to 10 second gap is used only while the bubble still has time left;
				// otherwise the next phrase follows right away.
				if (_currentTextBox.RemainingTime > 0)
				{
					yield return new WaitForSeconds(UnityEngine.Random.Range(5f, 10f));
				}
			}
		}

		public void Hide()
		{
			// Guards against repeated calls restarting the hide sequence. StopAllCoroutines also
			// ends the chatter loop and any scripted chain.
			if (_isHiding) { return; }
			_isHiding = true;
			_randomDialogsShow = false;
			StopAllCoroutines();
			// An inactive object cannot run coroutines, so the window stays in place.
			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(HideCoroutine());
			}
		}

		private void SetCharacterAnimation(Animator characterAnimator, string triggerName)
		{
			// All known triggers are cleared first so a leftover trigger cannot fire after the new
			// one; "Hide" is not in the list and so is never reset.
			foreach (var animationTrigger in _characterAnimationTriggers)
			{
				characterAnimator.ResetTrigger(animationTrigger);
			}

			characterAnimator.SetTrigger(triggerName);
		}

		private IEnumerator HideCoroutine()
		{
			bool textBoxHiding = false;

			if (LeftTextBox != null)
			{
				textBoxHiding = true;
				LeftTextBox.HideWithAnimation();
			}

			if (RightTextBox != null)
			{
				textBoxHiding = true;
				RightTextBox.HideWithAnimation();
			}

			// Bubbles get 0.5 s to animate out, then speakers 1 s to leave, before the window is
			// destroyed.
			if (textBoxHiding)
			{
				yield return new WaitForSeconds(0.5f);
			}

			bool speakerHiding = false;
			if (LeftSpeaker != null && _leftSpeakerAnimator != null)
			{
				SetCharacterAnimation(_leftSpeakerAnimator, "Hide");
				StateManager.SoundManager.PlayFxSound("hide_character", ChannelType.Left);
				speakerHiding = true;
			}

			if (RightSpeaker != null && _rightSpeakerAnimator != null)
			{
				SetCharacterAnimation(_rightSpeakerAnimator, "Hide");
				StateManager.SoundManager.PlayFxSound("hide_character", ChannelType.Right);
				speakerHiding = true;
			}

			if (speakerHiding)
			{
				yield return new WaitForSeconds(1f);
			}

			DestroyWindow();
		}

		public void DestroyWindow()
		{
			ScreenInfo.OnOrientationChange -= OnOrientationChange;
			DoDestroy(true);
		}
	}
}
