/*
 * Shows one conversation phrase in a speech bubble. Show localizes the phrase key, fills in any
 * insert strings with string.Format, and starts a coroutine that waits the start delay, triggers
 * the Appear animation, sets the label and then holds for the end delay. IsPrinting stays true
 * from the coroutine's start until the end delay passes, or until StopShowing, Hide or
 * HideWithAnimation stop all coroutines. The Animator is fetched in Awake, so Show and the hide
 * methods must run after it.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.modelsView.conversations;
using UnityEngine;

public class UIDynamicTextBox : MonoBehaviour
{
	public bool IsPrinting { get; private set; }
	public float RemainingTime { get; private set; }

	public GameObject SkipObject;
	public UILabel    TextLabel;
	public UISprite   TextBackground;

	private Animator 								_animator;
	private ConversationPhraseView 				_phraseView;
	
	private string 									_lastText;
    private string[] 								_lasTextParam;
	private bool 									_isNeedParam;

	private bool 									_isShowText;

	public void Awake()
	{
		_animator = GetComponent<Animator>();
		// Paired with the unsubscribe in OnDestroy so the static event does not call back into a
		// destroyed box.
		Localization.onLocalize += OnLocalizeChange;
		TextLabel.text = string.Empty;
	}

	private void OnLocalizeChange()
	{
		if (!string.IsNullOrEmpty(_lastText) && _isShowText)
		{
			string  text = Localization.Get(_lastText);
			if (_isNeedParam)
			{
				text = string.Format(text, _lasTextParam);
			}
		}
	}

	public void Show(bool passThePhrase, ConversationPhraseView phraseView, bool enableBubbleCollider = false, List<string> defaultInsertStrings = null)
	{
		// The collider is set for every phrase and is off unless the caller asks for it.
		TextBackground.gameObject.GetComponent<BoxCollider>().enabled = enableBubbleCollider;
		_phraseView = phraseView;

		_isShowText = false;
		if (phraseView.LocalizationKey != string.Empty)
		{
			string message = Localization.Get(phraseView.LocalizationKey);
			_lastText = phraseView.LocalizationKey;
			_isNeedParam = defaultInsertStrings != null && defaultInsertStrings.Count > 0;
			if (_isNeedParam)
			{
				_lasTextParam = defaultInsertStrings.ToArray();
				message = string.Format(message, _lasTextParam);
			}

			// Passing the phrase replaces the phrase's DelayBegin with zero, so the text appears
			// without the usual start wait.
			StartCoroutine(PrintTextInstantly(!passThePhrase ? phraseView.DelayBegin : 0, phraseView.DelayEnd, message));
		}
	}

	public void StopShowing()
	{
		_isShowText = false;
		StopAllCoroutines();
		IsPrinting = false;
	}

	public void Hide()
	{
		_isShowText = false;
		StopAllCoroutines();
		SetAnimationTrigger("InstantDisappear");
		IsPrinting = false;
	}

	public void HideWithAnimation()
	{
		_isShowText = false;
		StopAllCoroutines();
		SetAnimationTrigger("Disappear");
		IsPrinting = false;
	}

	private IEnumerator PrintTextInstantly(float delayBegin, float delayAfter, string text)
	{
		IsPrinting = true;
		
		yield return new WaitForSeconds(delayBegin);

		_isShowText = true;
		SetAnimationTrigger("Appear");
		TextLabel.text = text;
		SkipObject.SetActive(_phraseView.Skippable == "screen_click");

		RemainingTime = delayAfter;

		// A negative end delay means the phrase never ends by itself: this loop keeps IsPrinting
		// true until one of the stop or hide methods halts the coroutine.
		if (delayAfter < 0)
		{
			while (true)
			{
				yield return new WaitForSeconds(100f);
			}
		}

		yield return new WaitForSeconds(delayAfter);

		IsPrinting = false;
	}

	private void SetAnimationTrigger(string triggerId)
	{
		// All three triggers are cleared first so that a trigger set earlier but not yet consumed
		// cannot fire after this one, for example Appear followed by Hide in the same frame.
		_animator.ResetTrigger("Appear");
		_animator.ResetTrigger("Disappear");
		_animator.ResetTrigger("InstantDisappear");
		_animator.SetTrigger(triggerId);
	}

	public void OnBubbleClick()
	{
		Hide();
	}

	private void OnDestroy()
	{
		Localization.onLocalize -= OnLocalizeChange;
	}
}
