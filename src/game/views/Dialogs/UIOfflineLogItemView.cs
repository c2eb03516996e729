/*
 * Shows one row of the incoming PvP log: the attacker's name and hero, how long ago the attack
 * happened, the result, the resources lost, and the rating change, with revenge and replay
 * buttons. Init fills the row from an IncomingPvpItem, requests the attacker's social data
 * asynchronously, and builds both buttons. The owning UIOfflineLogView is hidden before revenge or
 * replay opens another screen. A replay is decoded with the player and opponent ids, inflated,
 * parsed from JSON, and handed to the replay screen. OnDestroy drops the pending user callback.
 */
namespace Assets.game.views.Dialogs
{
    using Assets.game.commands.crypt;
    using Assets.game.logger;
    using Assets.game.stateManager;
    using Assets.game.stateManager.display;
    using Assets.game.views.Buttons;
    using Assets.game.views.Widgets;
    using Assets.framework.models.incoming.pvp;
    using assets.framework.models.randoms;
    using Assets.framework.models.replay_maps;
    using Assets.framework.models.social_connect;
    using assets.framework.models.time;
    using assets.framework.core.repositories;
    using Ionic.Zlib;
    using Assets.game.modelsView.content;
    using Assets.game.modelsView.heroes;
    using Assets.game.modelsView.pve_maps.zones.battles;
    using Assets.framework.models.pve_maps.zones.battles;
    using UnityEngine;

    public class UIOfflineLogItemView : MonoBehaviour
    {
        #region UI-objects

        public GameObject RevengeButtonPlacer;
        public GameObject ReplayButtonPlacer;
        public UISprite HeroIcon;
        public UILabel FriendRatingLabel;
        public UILabel TimeLabel;
        public UISprite ResourceFoodSprite;
        public UILabel ResourceFoodLabel;
        public UISprite ResourceGoldSprite;
        public UILabel ResourceGoldLabel;
        public UILabel PvpRatingAwardLabel;
        public UISprite PvpRatingAwardSprite;
        public UILabel NameLabel;

        public GameObject AwardGameObject;
        public GameObject FoodGameObject;
        public GameObject GoldGameObject;
        public UILabel EventTypeLabel;
        public UISprite EventBackground;
        public Color LooseColor;
        public Color VictoryColor;
        public UIDragCamera DragCamera;

        #endregion

        /// <summary>
        /// The record shown by this row; read by Init, InitResources, OnReplayClicked and
        /// OnDestroy.
        /// </summary>
        private IncomingPvpItem _item;
        private StateManager _stateManager;
        private UiGetFriendButtonView _uiGetFriendButton;
        private UIOfflineLogView _parent;
        private UiAvatarView _heroAvatarView;
        /// <summary>
        /// _stateManager and _item must be assigned before InitResources, which reads both.
        /// </summary>
        public void Init(StateManager stateManager, IncomingPvpItem item, bool win, UIOfflineLogView parent)
        {
            _stateManager = stateManager;
            _item = item;
			_parent = parent;
            FriendRatingLabel.text = GameHelper.GetDigitString(item.FriendPvp);
            InitResources();
            // A defeat shows the rating change with a "-" sign in red, a victory with a "+" sign
            // in green.
            string sign;
            if (!win)
            {
                EventTypeLabel.text = Localization.Get("ui-log_defeat");
                EventBackground.color = LooseColor;
                sign = "-";
				PvpRatingAwardLabel.color = new Color32(200, 50, 50, 255);
            }
            else
            {
                EventTypeLabel.text = Localization.Get("ui-log_victory");
                EventBackground.color = VictoryColor;
                sign = "+";
				PvpRatingAwardLabel.color = new Color32(70, 150, 70, 255);
            }
            PvpRatingAwardLabel.text = sign + GameHelper.GetDigitString(item.PvpPoints);
            // A zero rating change hides the award block entirely.
            if (item.PvpPoints == 0) AwardGameObject.SetActive(false);
            // Elapsed seconds are the current Unix time minus the record's Ts, followed by the
            // localized "ago".
            TimeLabel.text = GetTime(TimeValue.GetUnixTime() - item.Ts) + " " + Localization.Get("ago");

            // The name arrives later through OnUserLoaded; the callback is removed in OnDestroy in
            // case the row dies first.
            stateManager.AllUsers.Get(item.UserId, OnUserLoaded);

            _uiGetFriendButton = RevengeButtonPlacer.GetComponent<UiGetFriendButtonView>();
			_uiGetFriendButton.Init(_stateManager, item.UserId, null, false, true);
            // When the friend button finishes loading the opponent, the log dialog is hidden and
            // the PvP screen opens with the loaded parameters.
            RevengeButtonPlacer.GetComponent<UiGetFriendButtonView>().GetFriend.OnLoaded += delegate(System.Collections.Generic.Dictionary<string, object> param)
            {
                _parent.Hide();
                _stateManager.Display.ShowScreen("UIPvPScreenView", param);
            };
            InitButtons();

            // Revenge is hidden if it was already taken, or if the attacker took no food, gold or
            // stars.
            if (item.Revenged != 0 || (_item.Food == 0 && _item.Gold == 0 && _item.Stars == 0))
                RevengeButtonPlacer.SetActive(false);
            // Records without replay data get no replay button.
            if (item.Replay == null) ReplayButtonPlacer.SetActive(false);

            // The hero icon resolves hero id, then HeroView, then the full icon content, then the
            // atlas and sprite; MakePixelPerfect sizes the sprite to its native dimensions.
            IncomingHero incomingHero = _item.IncomingHero;
            HeroView heroView = _stateManager.Views.HeroesView[incomingHero.Id.ToString()];
            ContentView contentView = _stateManager.Views.ContentsView[heroView.IconFull];
            UIAtlas atlas = _stateManager.Display.LoadAtlas(contentView);
            HeroIcon.atlas = atlas;
            HeroIcon.spriteName = contentView.Sprite;
            HeroIcon.MakePixelPerfect();
        }

        private void InitResources()
        {
            // The rating-change icon comes from the static "pvp" resource.
            string iconName = _stateManager.Views.StaticResourcesView["pvp"].IconSmall;
            ContentView content = _stateManager.Views.ContentsView[iconName];
            UIAtlas atlas = _stateManager.Display.LoadAtlas(content);
            PvpRatingAwardSprite.atlas = atlas;
            PvpRatingAwardSprite.spriteName = content.Sprite;

            // Non-zero losses get a leading "-"; a zero amount is shown without a sign.
            ResourceFoodLabel.text = _item.Food != 0 ? "-" + GameHelper.GetDigitString(_item.Food) : GameHelper.GetDigitString(_item.Food);
            ResourceGoldLabel.text = _item.Gold != 0 ? "-" + GameHelper.GetDigitString(_item.Gold) : GameHelper.GetDigitString(_item.Gold);

            iconName = _stateManager.Views.LimitedResourcesView["food"].IconSmall;
            content = _stateManager.Views.ContentsView[iconName];
            atlas = _stateManager.Display.LoadAtlas(content);
            ResourceFoodSprite.atlas = atlas;
            ResourceFoodSprite.spriteName = content.Sprite;
            iconName = _stateManager.Views.LimitedResourcesView["gold"].IconSmall;
            content = _stateManager.Views.ContentsView[iconName];
            atlas = _stateManager.Display.LoadAtlas(content);
            ResourceGoldSprite.atlas = atlas;
            ResourceGoldSprite.spriteName = content.Sprite;

			// With no gold lost, the food block takes gold's position so no gap is left where the
			// hidden gold block was.
			if (_item.Gold == 0)
                FoodGameObject.transform.localPosition = GoldGameObject.transform.localPosition;

            GoldGameObject.SetActive(_item.Gold != 0);
            FoodGameObject.SetActive(_item.Food != 0);
        }

        /// <summary>
        /// Инициализация кнопок мести и просмотра реплея
        /// </summary>
        private void InitButtons()
        {
            //кнопка "отомстить"
            ButtonPlacer placer = RevengeButtonPlacer.GetComponent<ButtonPlacer>();
            // AddChild loads the button prefab named "button_<size>_<type>" under the placer.
            GameObject instance = _stateManager.Display.AddChild(RevengeButtonPlacer, "button_" + placer.ButtonSize + "_" + placer.ButtonType);
            UiButtonTextController button = instance.GetComponent<UiButtonTextController>();
            button.Init(_stateManager, placer);
            button.TextLabel.text = Localization.Get("ui-revenge");
            // Revenge does not start at once: the friend button's click is queued on the parent's
            // OnDestroyedDialog and the parent is hidden. The opponent lookup therefore runs after
            // the dialog is destroyed, and its OnLoaded handler from Init opens the PvP screen.
            UIEventListener.Get(button.gameObject).onClickCustom += delegate(GameObject go)
            {
                _parent.OnDestroyedDialog += _uiGetFriendButton.OnButtonClick;
                _parent.Hide();
            };
            // Lets a drag that starts on the button still scroll the list.
            button.gameObject.AddComponent<UIDragScrollView>();

            //кнопка просмотра реплея
            placer = ReplayButtonPlacer.GetComponent<ButtonPlacer>();
            instance = _stateManager.Display.AddChild(ReplayButtonPlacer, "button_" + placer.ButtonSize + "_" + placer.ButtonType);
            button = instance.GetComponent<UiButtonTextController>();
            button.Init(_stateManager, placer);
            button.TextLabel.text = Localization.Get("ui-replay");
            UIEventListener.Get(button.gameObject).onClickCustom += OnReplayClicked;
            button.gameObject.AddComponent<UIDragScrollView>();
        }

        /// <summary>
        /// Only the largest non-zero unit is shown, because the checks run from seconds up and each
        /// later one overwrites the format. For example, 3725 s is 1 h 2 m 5 s, and Hours &gt; 0
        /// picks "{1}", giving "1" plus the localized hour suffix. Anything under a minute shows
        /// seconds, including 0.
        /// </summary>
        private string GetTime(long seconds)
        {
            System.TimeSpan time = System.TimeSpan.FromSeconds(seconds);

            string stringTime = "{3}" + Localization.Get("s");
            if (time.Minutes > 0) stringTime = "{2}" + Localization.Get("m");
            if (time.Hours > 0) stringTime = "{1}" + Localization.Get("h");
            if (time.Days > 0) stringTime = "{0}" + Localization.Get("d");

            return string.Format(stringTime, time.Days, time.Hours, time.Minutes, time.Seconds);
        }

        /// <summary>
        /// Обработчик нажатия кнопки просмотра реплея
        /// </summary>
        /// <param name="go">Объект кнопки</param>
        public void OnReplayClicked(GameObject go)
        {
            // The player id and the opponent id, in that order, are given to the Decoder together
            // with a fixed key string.
            string playerId = _stateManager.Player.Id;
            string opponentId = _item.UserId;

            System.Collections.Generic.List<string> ids = new System.Collections.Generic.List<string>();
            ids.Add(playerId);
            ids.Add(opponentId);

            Decoder decoder = new Decoder(ids, "REPLACE_WITH_REPLAY_KEY");
            // The stored replay is decoded first, then inflated with Ionic Zlib into JSON text.
            string decodedReplay = ZlibStream.UncompressString(decoder.Decode(_item.Replay.Replay));
            GameLogger.Log(decodedReplay);
			// The parsed replay must contain "battle_map" and "complexity_id"; both are read
			// below.
			System.Collections.Generic.Dictionary<string, object> replayDict = (System.Collections.Generic.Dictionary<string, object>)fastJSON.JSON.Instance.Parse(decodedReplay);
            BattleView battleView = new BattleView(new RawNode(replayDict["battle_map"]), _stateManager.Player);

            // The replay battle is built from the "match3" randoms node and the pvp_maps node "0"
            // rather than from data in the replay itself.
            assets.framework.models.randoms.Random random = new assets.framework.models.randoms.Random("replay_show", _stateManager.Repositories.Get("randoms").GetNode("match3", '/'), RawNode.emptyNode, null, null);
            ReplayBattle battle = new ReplayBattle("current_pvp", _stateManager.Repositories.Get("pvp_maps").GetNode("0", '/'), RawNode.emptyNode, new BattleEvent(), _stateManager.Player, random);
            battle.SetComlexityId(replayDict["complexity_id"].ToString());

			// These keys (the battle, its view, the raw replay text and the opponent record) are
			// the parameters passed to UIReplayScreenView.
			System.Collections.Generic.Dictionary<string, object> param = new System.Collections.Generic.Dictionary<string, object>();
            param.Add("battle", battle);
            param.Add("battleView", battleView);
            param.Add("replay", decodedReplay);
            param.Add("opponent", _item);
            _stateManager.Display.ShowScreen("UIReplayScreenView", param);
            // Hides whichever dialog is current once the replay screen is shown.
            _stateManager.Display.CurrentDialog.Hide();

            GameLogger.Log(_item.Replay.Replay);

        }

        private void OnDestroy()
        {
            // Skips cleanup when the row is destroyed before Init ran.
            if (_stateManager == null || _item == null) return;
            _stateManager.AllUsers.RemoveCallback(_item.UserId, OnUserLoaded);
        }

        private void OnUserLoaded(SocialConnect socialConnect)
        {
            // The callback can arrive after the label is gone or with no data, so both are
            // checked.
            if (socialConnect == null || NameLabel == null) return;
            NameLabel.text = socialConnect.SocialInfo.Name;
        }
    }
}
