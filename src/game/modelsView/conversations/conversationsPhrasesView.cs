/*
 * Builds conversations. ConversationsView maps each conversation id to a ConversationsPhrasesView.
 * That object holds the phrase collection, the left and right speaker prefabs, and a Requirement
 * built through FactoryManager for the user. Each ConversationPhraseView holds one line's
 * localization key, speaker side, delays, per-side character, animation and sound overrides, and
 * event names.
 */
using assets.framework.core.factories;
using assets.framework.core.repositories;
using assets.framework.models.requirement;
using assets.framework.models.users;

namespace Assets.game.modelsView.conversations
{
    /// <summary>
    /// One dialogue line. All strings default to empty, all delays to 0, and StayOnScreen to false.
    /// </summary>
    public class ConversationPhraseView : ModelView
    {
        public string LocalizationKey	{ get; private set; }
        public float DelayBegin { get; private set; }
        public float DelayInside { get; private set; }
        public float DelayEnd { get; private set; }
        public string CustomCharacterLeft { get; private set; }
        public string CustomCharacterRight { get; private set; }
        public string LeftAnimation { get; private set; }
        public string RightAnimation { get; private set; }
        public string LeftSoundFX { get; private set; }
        public string RightSoundFX { get; private set; }
        public string SpeakerSide { get; private set; }
        /// <summary>
        /// Read as a string, not a bool, so callers compare its text value.
        /// </summary>
        public string Skippable { get; private set; }
        public string TutorialEvent { get; private set; }
        public string ScreenEvent { get; private set; }
        public bool StayOnScreen { get; private set; }
        
        public ConversationPhraseView(RawNode node) : base (node) {
            // The config key "localization" fills LocalizationKey, and "speaker" fills
            // SpeakerSide.
            LocalizationKey = node.GetString("localization", string.Empty);
            SpeakerSide = node.GetString("speaker", string.Empty);
            CustomCharacterLeft = node.GetString("custom_character_left", string.Empty);
            CustomCharacterRight = node.GetString("custom_character_right", string.Empty);
            DelayBegin = node.GetFloat("delay_begin", 0);
            DelayInside = node.GetFloat("delay_inside", 0);
            DelayEnd = node.GetFloat("delay_end", 0);
            LeftAnimation = node.GetString("left_animation", string.Empty);
            RightAnimation = node.GetString("right_animation", string.Empty);
            LeftSoundFX = node.GetString("left_sound_fx", string.Empty);
            RightSoundFX = node.GetString("right_sound_fx", string.Empty);
            Skippable = node.GetString("skippable", string.Empty);
            StayOnScreen = node.GetBool("stay_on_screen", false);
            TutorialEvent = node.GetString("tutorial_event", string.Empty);
            // The config key is "event", not "screen_event".
            ScreenEvent = node.GetString("event", string.Empty);
        }
    }

    /// <summary>
    /// Keyed collection of phrases; it has no user, unlike its parent conversation.
    /// </summary>
    public class ConversationPhrases : ModelsViews<ConversationPhraseView>
    {
        public ConversationPhrases(RawNode dictionaryRawNode) : base(dictionaryRawNode)
        {}
    }

    /// <summary>
    /// One conversation: its phrases, the speaker prefabs and the requirement that gates it.
    /// </summary>
    public class ConversationsPhrasesView : ModelView
    {
        public ConversationPhrases ConversationPhrases 	{ get; private set; }
        /// <summary>
        /// Public fields, unlike the other members, so they can be reassigned after construction.
        /// </summary>
        public string LeftSpeakerPrefab;
        public string RightSpeakerPrefab;
        public IRequirement Requirement { get; private set; }
        
        public ConversationsPhrasesView(RawNode dictionaryRawNode, IUser user) : base(dictionaryRawNode, user)
        {
            // The phrases come from the "phrases" subtree.
            ConversationPhrases = new ConversationPhrases(dictionaryRawNode.GetNode("phrases", '/'));
            LeftSpeakerPrefab = dictionaryRawNode.GetString("left_speaker_prefab", string.Empty);
            RightSpeakerPrefab = dictionaryRawNode.GetString("right_speaker_prefab", string.Empty);
            // The requirement is built through the FactoryManager singleton from the "requirement"
            // subtree, with the same user passed to the base.
            Requirement = FactoryManager.Instance.Build<Requirement>(dictionaryRawNode.GetNode("requirement", '/'), user);
        }
    }

    /// <summary>
    /// The user passed here is handed to the base collection along with the node.
    /// </summary>
    public class ConversationsView : ModelsViews<ConversationsPhrasesView>
    {
        #region =========== Init ====================
        public ConversationsView(RawNode dictionaryRawNode, IUser user) : base(dictionaryRawNode, user)
        {}
        #endregion
    }
}
