/*
 * Drives the balloon building on the main screen. It shows a lock sprite while balloon "0"'s
 * requirement is unmet; a click then opens the balloon dialog if the requirement is met, or else
 * floats a red requirement hint. Init must run first: it stores the state manager, hooks the
 * click, and subscribes to the townhall's upgrade_completed event so the lock is rechecked after
 * each upgrade. OnDestroy unsubscribes that same handler.
 */
using Assets.game.stateManager;
using Assets.framework.models.balloon;
using assets.framework.core.factories;
using assets.framework.models.requirement;
using assets.framework.core.events;
using Assets.framework.models.buildings;
using Assets.game.views.requirements.requirementStrings;

namespace Assets.game.views.Balloon
{
    public class UiBalloonBuilding : UnityEngine.MonoBehaviour
    {
        public UnityEngine.GameObject ClickableObject;
        public UnityEngine.SpriteRenderer LockedSprite;

        private StateManager _stateManager;
        private UiMainScreenView _mainScreenView;
        private UiHUDText _uiHUDText;



        public void Init(StateManager stateManager)
        {
            _stateManager = stateManager;

            // This is null when the current screen is not the main screen; the click handler
            // checks for that before reading inventory mode.
            _mainScreenView = stateManager.Display.CurrentScreen as UiMainScreenView;

            UIEventListener.Get(ClickableObject).onClickCustom += OnBalloonClick;

            // Includes inactive children. Sorting orders are raised by 900 relative to their
            // current values, so each further call to Init adds another 900.
            UnityEngine.SpriteRenderer[] renderers = GetComponentsInChildren<UnityEngine.SpriteRenderer>(true);
            foreach (UnityEngine.SpriteRenderer sr in renderers)
                sr.sortingOrder += 900;

            CheckBalloonRequirement();
            _uiHUDText = new UiHUDText(stateManager, stateManager.Display.CurrentScreen.gameObject);
            _uiHUDText.SetSpeed(1f);

            TownhallUpgradeAttach();
        }


        /// <summary>
        /// Runs at Init and again after each townhall upgrade. When the requirement is met and no
        /// balloon is available, a new one is generated before the lock is hidden.
        /// </summary>
        private void CheckBalloonRequirement()
        {
            var balloon = _stateManager.Player.Balloons["0"];
            if (balloon.Requirement.Check())
            {
                if (!balloon.CheckBaloonAvailable())
                    balloon.Generate();

                LockedSprite.enabled = false;
            }
            else
            {
                LockedSprite.enabled = true;
            }
        }


        private void OnBalloonClick(UnityEngine.GameObject go)
        {
            // Clicks are ignored while the builder view is in inventory mode.
            if (_mainScreenView != null && _mainScreenView.UiBuilderView.InventoryMode)
                return;

			if (_stateManager.Player.Balloons["0"].Requirement.Check())
			{
                _stateManager.Display.ShowDialog("UIBalloonDialog", null, null);
			}
			else
            {
                // Builds the requirement's string view through the factory, keyed by the
                // requirement's Id, only to read its short text for the hint.
                RequirementStringView requirementString = (RequirementStringView)FactoryManager.Instance.Build<StateManager, IRequirement>(typeof(RequirementStringView), _stateManager.Player.Balloons["0"].Requirement.Id(), _stateManager, _stateManager.Player.Balloons["0"].Requirement);
                _uiHUDText.ShowHUDText(Localization.Get("ui_requirement") + "\n" + requirementString.RequirementShortString, UnityEngine.Color.red, new UnityEngine.Vector3(100, 300, 0));
            }
        }


        private void TownhallUpgradeAttach()
        {
            BuildingTemplate townhall = _stateManager.Player.BuilderMaps["0"].Buildings["townhall"];
            // The third argument is a label sent with the subscription. Detach below uses the same
            // event and handler, so the two calls match.
            townhall.Event.Attach(townhall.BuildingTemplateEvent.Building.upgrade_completed, UpgradeTownhall, "BalloonBuilding->Init");
        }


        private void TownhallUpgradeDetach()
        {
            BuildingTemplate townhall = _stateManager.Player.BuilderMaps["0"].Buildings["townhall"];
            townhall.Event.Detach(townhall.BuildingTemplateEvent.Building.upgrade_completed, UpgradeTownhall);
        }


        private void UpgradeTownhall(CoreParams coreParams, IModelParams modelParams)
        {
            CheckBalloonRequirement();
        }


        private void OnDestroy()
        {
            TownhallUpgradeDetach();
        }
    }
}
