/*
 * Shows the player's experience level with an icon, a tooltip and a progress bar measured within
 * the current level. Init resolves the view data, fills the widgets and subscribes to the
 * experience model's changed and level-up events; OnDestroy detaches both. Amounts are kept
 * relative to the start of the current level. A change event stores pending points, Update drains
 * them into the bar a step at a time, and a level-up subtracts the finished level's width and
 * recomputes the next one.
 */
using System;
using assets.framework.core.events;
using Assets.framework.models.experiences;
using assets.framework.models.resources.resources;
using Assets.game.Components.ResourcesLoad.ResourceProgress;
using Assets.game.modelsView.resources;
using Assets.game.stateManager;
using Assets.game.views;
using Assets.game.views.Widgets;
using UnityEngine;

namespace Assets.game.Components
{
    /// <summary>
    /// Контроллет вверхней панели для отображения состояния игрока
    /// </summary>
    public class UiExperienceView : MonoBehaviour
    {
        public UILabel LevelLabel;
        public UIWidget ProgressPlacer;
        public UISprite IconSprite;
        public GameObject TooltipPlacer;
        public BoxCollider TooltipCollider;
        public Animator Animator;
        public TooltipOrientation TooltipOrientation;

        private StateManager _stateManager;
        /// <summary>
        /// Pending points not yet shown in the progress bar; Update moves them into _amount.
        /// </summary>
        private int _points;
        /// <summary>
        /// Experience earned within the current level, not the total.
        /// </summary>
        private int _amount;
        /// <summary>
        /// Experience needed to go from the current level to the next.
        /// </summary>
        private int _nextLevelAmount;
        private float _time;
        private IProgress _progress;
        private Experience _experienceResource;
        private ResourceView _resourceView;
        private UiAnimatedTooltip _tooltip;

        public void Init(StateManager stateManager, Experience experienceResource)
        {
            _stateManager = stateManager;
            _experienceResource = experienceResource;
            _resourceView = stateManager.Views.ExperiencesView[_experienceResource.Id];
            InitView();
            _stateManager.Player.Experiences["experience"].Event.Attach(
				_stateManager.Player.Experiences["experience"].ExperienceEvent.changed, ExperienceChanged, "UiExperienceView->Init");
            _stateManager.Player.Experiences["experience"].Event.Attach(
				_stateManager.Player.Experiences["experience"].ExperienceEvent.levelUp, ExperiencelevelUp, "UiExperienceView->Init");
        }

        private void InitView()
        {
            var content = _stateManager.Views.ContentsView[_resourceView.IconMedium];
            var atlasIcon = _stateManager.Display.LoadAtlas(content);
            IconSprite.atlas = atlasIcon;
            IconSprite.spriteName = content.Sprite;

            _tooltip = _stateManager.Display.LoadTooltip(TooltipPlacer.transform, TooltipCollider, TooltipOrientation);

            if (!string.IsNullOrEmpty(_resourceView.StoreCaptionText))
            {
                _tooltip.SetTitleKey(_resourceView.StoreCaptionText);
            }
            if (!string.IsNullOrEmpty(_resourceView.StoreCaptionDescription))
            {
                _tooltip.SetTextKey(_resourceView.StoreCaptionDescription);
            }

			var function = _stateManager.Player.Experiences["experience"].ExperienceFunction as TableExperience;
			_amount = _stateManager.Player.Experiences["experience"].Amount;
            // With made-up table values Experience(3)=100 and Experience(4)=250, a total of 130
            // gives level 3, _nextLevelAmount 150 and _amount 30.
            var level = function.Level(_amount);
			_nextLevelAmount = function.Experience(level + 1) - function.Experience(level);
			_amount -= function.Experience(level);

            UpdateLevel(level.ToString());
            InitProgressBar();
        }

        protected virtual void InitProgressBar()
        {
            var progressGo = _stateManager.Display.LoadPrefab("progress_bar");
			_progress = NGUITools.AddChild(ProgressPlacer.gameObject, progressGo).GetComponent<Progress>();
            _progress.Init(_stateManager, ProgressForegroundType.Orange, ProgressDirection.Left, _amount, _nextLevelAmount, ProgressPlacer.width);
        }

        void UpdateLevel(string text)
        {
            LevelLabel.text = text;
            // Fires the Collect animation trigger on every level update, including the first one
            // from InitView.
            Animator.SetTrigger("Collect");
        }

        void UpdateProgress(int cur, int max)
        {
            _progress.SetMaximum(max);
            _progress.UpdateProgress(cur);
        }

        void ChangeLevel(int level)
        {
			var function = _stateManager.Player.Experiences["experience"].ExperienceFunction as TableExperience;
            // Subtracts the finished level's width: with _amount 170 and a previous width of 150,
            // the bar starts the new level at 20.
            _amount -= _nextLevelAmount;
			_nextLevelAmount = function.Experience(level + 1) - function.Experience(level);
            UpdateLevel(level.ToString());
            UpdateProgress(_amount, _nextLevelAmount);
        }

        void ChangeAmount(int amount, int oldAmount)
        {
            _points = amount;
        }

        void ExperienceChanged(CoreParams cp, IModelParams modelParams)
        {
            var resourceParams = (ResourcesParams)modelParams;
            ChangeAmount(resourceParams.OldAmount, resourceParams.Amount);
        }

        void ExperiencelevelUp(CoreParams cp, IModelParams modelParams)
        {
            var resourceParams = (ResourcesParams)modelParams;
            ChangeLevel(resourceParams.Amount);
        }

        public virtual void OnChangeOrientation(GameObject leftResourcesPlacer)
        {
            // Keeps local position, rotation and scale when moving under the new placer.
            transform.SetParent(leftResourcesPlacer.transform, false);
        }

        void Update()
        {
            _time += Time.deltaTime;
            // Runs at most one step per Update call, and only after at least 0.01 seconds have
            // accumulated.
            if (_points != 0 && _time >= 0.01f)
            {
                _time = 0f;
                // Each step moves a tenth of the remaining points, or all of them once fewer than
                // ten remain: 57 pending become 52, 47, 43 and so on, while 7 pending move in one
                // step. Integer division truncates toward zero, so negative pending points shrink
                // the same way.
                var diff = _points / 10;
                diff = diff != 0 ? diff : _points % 10;
                _points -= diff;
                _amount += diff;
                UpdateProgress(_amount, _nextLevelAmount);
            }
        }

        void OnDestroy()
        {
            // Requires Init to have run, since _stateManager is only set there.
            _stateManager.Player.Experiences["experience"].Event.Detach(
                _stateManager.Player.Experiences["experience"].ExperienceEvent.changed, ExperienceChanged);
			_stateManager.Player.Experiences["experience"].Event.Detach(
                _stateManager.Player.Experiences["experience"].ExperienceEvent.levelUp, ExperiencelevelUp);
            if (_tooltip != null)
            {
				Destroy(_tooltip.gameObject);
            } 
        }
    }
}
