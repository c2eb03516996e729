/*
 * Drives a clickable map object linked to a player action, with an animated tooltip under
 * TooltipPlacer. A click on the tooltip's collider toggles the tooltip when the action's
 * requirement passes, and otherwise shows a throttled requirement text. When the tooltip raises
 * OnClearFlotsam, the controller fires OnClearFlotsamAction and destroys itself.
 */
using System;
using assets.framework.core.factories;
using Assets.game.modelsView.map;
using Assets.game.stateManager;
using Assets.game.views.requirements.requirementStrings;
using Assets.game.views.Widgets;
using UnityEngine;

namespace Assets.game.views.Map
{
    public class UiFlotsamController : MonoBehaviour
    {
        public GameObject TooltipPlacer;
        public UIDragCamera DragCamera;
        public Action OnClearFlotsamAction;

        private UiAnimatedTooltipFlotsam _tooltipDamageModifer;
        private StateManager _stateManager;
        private BoxCollider _collider;
        private Assets.framework.models.actions.Action _itemAction;
        private float _currentRequirementTextDelay;
        /// <summary>
        /// Sets the throttle length for requirement texts and also the start delay after Init.
        /// </summary>
        private float _textAppearDelay = 0.3f;

        public MapFlotsamView ItemView { get; private set; }

        public void Init(StateManager stateManager, MapFlotsamView itemView)
        {
            Camera camera = stateManager.Display.GameCamera;
            DragCamera.draggableCamera = camera.GetComponent<UIDraggableCamera>() ?? camera.gameObject.AddComponent<UIDraggableCamera>();

            _stateManager = stateManager;
            ItemView = itemView;
            // The action is looked up once by the view's ActionId and reused by every click.
            _itemAction = _stateManager.Player.Actions[itemView.ActionId];
            _collider = TooltipPlacer.GetComponent<BoxCollider>();

            // Starting the countdown at 0.3 s means clicks right after Init show no requirement
            // text.
            _currentRequirementTextDelay = _textAppearDelay;

            UiAnimatedTooltipFlotsam animatedTooltipFlotsam = _stateManager.Display.AddChild(TooltipPlacer, "floatsam_tooltip").GetComponent<UiAnimatedTooltipFlotsam>();
            _tooltipDamageModifer = animatedTooltipFlotsam;
            animatedTooltipFlotsam.Init(_collider, _stateManager, ItemView);
            animatedTooltipFlotsam.OnClearFlotsam += OnClearFlotsam;

            // The click listener sits on the collider's object, the same collider handed to the
            // tooltip.
            UIEventListener.Get(_collider.gameObject).onClickCustom += OnClick;
        }

        private void OnClick(GameObject go)
        {
            ShowTooltip();
        }

        public void ShowTooltip()
        {
            if (_itemAction.Requirement.Check())
            {
                // When the requirement is met, clicks go to the tooltip's ChangeState instead of
                // any text.
                _tooltipDamageModifer.ChangeState();
            }
            else
            {
                if (_currentRequirementTextDelay <= 0)
                {
                    _currentRequirementTextDelay = _textAppearDelay;
                    var note = _stateManager.Display.LoadPrefab("UIRequirementText");
                    var textGo = NGUITools.AddChild(gameObject, note);
                    var requirementStringView = FactoryManager.Instance.Build<StateManager, assets.framework.models.requirement.IRequirement>(typeof(RequirementStringView), _itemAction.Requirement.Id(), _stateManager, _itemAction.Requirement) as RequirementStringView;
                    var requirementText = textGo.GetComponent<RequirementText>();
                    var requirement = requirementStringView.RequirementRichTextString;
                    // Up to four space-separated words go one per line, and longer text breaks
                    // after ", ".
                    requirement = requirement.Split(' ').Length <= 4 ? requirement.Replace(' ', '\n') : requirement.Replace(", ", ",\n");
                    requirementText.Init(requirement, string.Empty);
                }
            }
        }

        private void OnClearFlotsam()
        {
            if (OnClearFlotsamAction != null)
            {
                // The outside listener runs before the object is destroyed, so it can still read
                // ItemView.
                OnClearFlotsamAction();
            }

            Destroy(this.gameObject);
        }

        private void Update()
        {
            if (_currentRequirementTextDelay > 0)
            {
                // Counts down once per frame; a value at or below zero lets the next failing click
                // show text.
                _currentRequirementTextDelay -= Time.deltaTime;
            }
        }

        private void OnDestroy()
        {
            // Clearing the callback and unsubscribing from the tooltip stop a tooltip event from
            // reaching this destroyed controller.
            OnClearFlotsamAction = null;
            if (_tooltipDamageModifer.OnClearFlotsam != null)
            {
                _tooltipDamageModifer.OnClearFlotsam -= OnClearFlotsam;
            }
        }
    }
}
