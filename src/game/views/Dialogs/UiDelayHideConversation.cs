using UnityEngine;

namespace Assets.game.views.Dialogs
{
	using System.Collections;
	using Assets.game.modelsView.conversations;
	using Assets.game.stateManager;

	public class UiDelayHideConversation : MonoBehaviour
	{
		private StateManager _stateManager;
		private ConversationPhraseView _conversationPhrase;

		public void Init(StateManager stateManager, ConversationPhraseView conversationPhrase)
		{
			_stateManager = stateManager;
			_conversationPhrase = conversationPhrase;
			// Started on the UI root, not on this object, so the timer keeps running if this
			// object is destroyed or turned off.
			_stateManager.Display.UiRoot.StartCoroutine(HideCoroutine());
		}

		private IEnumerator HideCoroutine()
		{
			yield return new WaitForSeconds(_conversationPhrase.DelayEnd);
			// After DelayEnd seconds the phrase's Skippable value is sent as its pass condition;
			// if the conversation has already closed, nothing happens.
			if (_stateManager.Display.CurrentConversationController != null)
			{
				_stateManager.Display.CurrentConversationController.CheckPassCondition(_conversationPhrase.Skippable);
			}
		}
	}
}
