/*
 * Shows on the top panel how many builders are free out of how many are bought, as
 * "available/bought". Init draws the count, sets the tooltip, adds a bar if there is a placer, and
 * subscribes to the bought, begin and complete events of builder map "0"'s construction list. Each
 * of these events makes UpdateAmount count the whole list again. OnDestroy detaches the same three
 * handlers, and the buy button opens the extra builders dialog.
 */
using assets.framework.core.events;
using Assets.framework.models.map;
using Assets.game.Components.ResourcesLoad.ResourceProgress;
using Assets.game.stateManager;
using Assets.game.modelsView.resources;
using UnityEngine;
using UniLinq;

namespace Assets.game.Components.ResourcesLoad
{
    /// <summary>
    /// Класс отвечающий за отображение ресурса на верхней панели интерфейса
    /// </summary>
    public class UiExtraBuilderResourceView : UiResourceView
    {
        private int _amountBuilders;
        private int _amountAvailableBuilders;
        private int _amountAllBuilders;
        private CurrentConstructions _constructions;

        public override void Init(StateManager stateManager)
        {
            base.Init(stateManager);
            // UpdateAmount reads the map directly, so it can run before _constructions is set.
            UpdateAmount();
            Tooltip.SetTitleKey("ui-extrabuilder_name");
            Tooltip.SetTextKey("ui-extrabuilder_description");
            InitProgressBar();
            _constructions =_stateManager.Player.BuilderMaps["0"].CurrentConstructions;
            _constructions.Event.Attach(_constructions.CurrentConstructionEvent.Bought, OnBouthConstruction, "UiExtraBuilderResourceView->Init");
            _constructions.Event.Attach(_constructions.CurrentConstructionEvent.Begin, OnBeginConstruction, "UiExtraBuilderResourceView->Init");
            _constructions.Event.Attach(_constructions.CurrentConstructionEvent.Complete, OnCompleteConstruction, "UiExtraBuilderResourceView->Init");
        }

        private void OnCompleteConstruction(CoreParams coreParams, IModelParams modelParams)
        {
            UpdateAmount();
        }

        private void OnBeginConstruction(CoreParams coreParams, IModelParams modelParams)
        {
            UpdateAmount();
        }

        private void OnBouthConstruction(CoreParams coreParams, IModelParams modelParams)
        {
            UpdateAmount();
        }

        /// <summary>
        /// Counts from zero on every call. With three constructions, two of them bought and one of
        /// those available, the label reads 1/2 and the buy button stays, since 3 differs from 2.
        /// </summary>
        private void UpdateAmount()
        {
            _amountBuilders = 0;
            _amountAvailableBuilders = 0;
            _amountAllBuilders = 0;
            foreach (var construction in _stateManager.Player.BuilderMaps["0"].CurrentConstructions)
            {
                if(construction.Value.Bought)
                    _amountBuilders++;
                if(construction.Value.Bought && construction.Value.Available)
                    _amountAvailableBuilders++;
                _amountAllBuilders++;
            }
            AmountLabel.text = _amountAvailableBuilders + "/" + _amountBuilders;
            // Once every construction is bought, the buy button is hidden, and nothing in this
            // class shows it again.
            if (_amountAllBuilders == _amountBuilders && BuyButtonPlacer != null)
                BuyButtonPlacer.SetActive(false);
        }

        protected virtual void InitProgressBar()
        {
            // Views without a placer get no bar.
            if (ProgressPlacer == null)
                return;
            GameObject progressBarPrefab = _stateManager.Display.LoadPrefab("progress_bar",false);
            Progress = NGUITools.AddChild(ProgressPlacer.gameObject,progressBarPrefab).GetComponent<Progress>();
            // The bar starts at a fixed 0 of 10 and has no label.
            Progress.Init(_stateManager,ProgressForegroundType.Orange, ProgressDirection.Right, 0, 10, ProgressPlacer.width);
        }

        protected override void OnBuyClicked(GameObject go)
        {
            // Opens the dialog only when no other dialog is open.
            if (_stateManager.Display.CurrentDialog == null)
            {
                _stateManager.Display.ShowDialog("UIExtraBuildersView");
            }
        }

        void OnDestroy()
        {
            // Uses the list stored in Init, so the handlers come off the same object they were
            // attached to.
            _constructions.Event.Detach(_constructions.CurrentConstructionEvent.Bought, OnBouthConstruction);
            _constructions.Event.Detach(_constructions.CurrentConstructionEvent.Begin, OnBeginConstruction);
            _constructions.Event.Detach(_constructions.CurrentConstructionEvent.Complete, OnCompleteConstruction);
        }
    }
}
