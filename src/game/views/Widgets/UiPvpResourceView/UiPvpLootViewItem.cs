/*
 * A loot item that starts at the rounded start amount and counts down as buildings holding its
 * resource are destroyed, spreading each decrease over several frames in Update.
 */
using Assets.framework.models.pvp_maps;
using Assets.game.modelsView.resources;
using Assets.game.stateManager;
using Assets.game.views.Field;
using UnityEngine;

namespace Assets.game.views.Widgets.UiPvpResourceView
{
    public class UiPvpLootViewItem : ResourcePvpView
    {
        public override void Init(StateManager stateManager, PvpBattle battle, int resourceAmount, string resourceId, ResourceView resourceView, FieldView fieldView, string additionalTextAmount = "")
        {
            // The base gets an empty prefix. The prefix is added only to the first amount shown
            // here; the amounts written by Update have no prefix.
            base.Init(stateManager, battle, resourceAmount, resourceId, resourceView, fieldView, string.Empty);
            _currentAmount = _startAmount;
            SetAmountString(additionalTextAmount + GameHelper.GetDigitString((int)_currentAmount, "\u2009"));
            _fieldView.OnBuildingDestroy += OnBuildingDestroyed;
        }

        private void OnBuildingDestroyed(string building)
        {
            if (_battle.BuildingResources.ContainsKey(building) && _battle.BuildingResources[building].ContainsKey(_resourceId))
            {
                // Each destroyed building holding this resource queues an equal share, so 1230
                // over 3 buildings queues 410 each. The listener receives the queued points not
                // yet drained, truncated to an int.
                _points += _startAmount / _battle.ResourceBuildingsCount[_resourceId];
                if (OnResourceChanged != null)
                {
                    OnResourceChanged(_resourceId, (int)_points);
                }
            }
        }

        private void Update()
        {
            if (_points < 1)
            {
                return;
            }

            // Each frame drains min(points, speed), where speed is round(startAmount / 1.5 *
            // deltaTime) with a minimum of 1. With 1230 and a 0.02 s frame, speed is 16, so 410
            // points take about 26 frames. A remainder below 1 stays queued.
            var speed = Mathf.RoundToInt(_startAmount / SpeedChangeResources * Time.deltaTime);
            speed = speed == 0 ? 1 : speed;
            var delta = _points - speed;
            delta = delta < 0 ? _points : speed;

            _currentAmount = Mathf.Max(0, _currentAmount - delta);
            _points = Mathf.Max(0, _points - delta);

            SetAmountString(GameHelper.GetDigitString((int)_currentAmount, "\u2009"));
        }

        private void OnDestroy()
        {
            if (_fieldView != null && _fieldView.OnBuildingDestroy != null)
            {
                _fieldView.OnBuildingDestroy -= OnBuildingDestroyed;
            }
        }
    }
}
