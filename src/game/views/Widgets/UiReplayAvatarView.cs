/*
 * Replay avatar that shows the opponent's name under a localized captain title and plays a phrase
 * animation for each phrase sent. EndSendPhrase clears the field's in-process flag, and
 * OnDestroyed removes the phrase subscription made in Init.
 */
using Assets.framework.models.social_connect;
using Assets.game.stateManager;
using Assets.game.views.Field;
using UnityEngine;

namespace Assets.game.views.Widgets
{
    public class UiReplayAvatarView : UiBaseAvatarView
    {
        public UILabel OpponentName;

        public override void Init(StateManager stateManager, FieldView field, string userId, int width = 50, int height = 50)
        {
            base.Init(stateManager, field, userId, width, height);
            FieldView.OnPhraseSend += SendPhrase;
        }

        protected override void OnUserLoaded(SocialConnect socialConnect)
        {
            OpponentName.text = Localization.Get("ui-captain") + "\n" + socialConnect.SocialInfo.Name;
        }

        public override void SendPhrase(string phraseId)
        {
            // The text is set before the animation starts, so it is visible as soon as the
            // animation plays.
            SendedPhraseLabel.text = _stateManager.Views.PhrasesView[phraseId].Phrase;
            GetComponent<Animation>().Play("SendPhrase");
        }

        public void EndSendPhrase()
        {
            _field.InProcess = false;
        }

        protected override void OnDestroyed()
        {
            base.OnDestroyed();
            FieldView.OnPhraseSend -= SendPhrase;
        }
    }
}
