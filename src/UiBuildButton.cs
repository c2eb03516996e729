/*
 * Shows a badge on the build button with how many more buildings the player may still place from
 * the shop on builder map "0". Init stores the state manager, fills the badge once, and ties one
 * refresh handler to three events: construction begin, construction complete and template bought.
 * OnDestroy detaches the same three handlers. The count adds up the room left under each select
 * requirement's limit, over the shop buildings whose requirements pass.
 */
using Assets.framework.models.buildings;
using Assets.framework.models.map;
using Assets.framework.models.requirement;
using assets.framework.models.resources.limitedResources;
using Assets.game.modelsView.buildings;
using Assets.game.stateManager;
using UnityEngine;
using assets.framework.core.events;

public class UiBuildButton : MonoBehaviour
{
    #region

    public UILabel AmountLabel;
    public UISprite AmountSpite;
    private StateManager _stateManager;

    private BuilderMap _builderMap;

    #endregion

    #region Methods

    public void Init(StateManager stateManager)
    {
        _stateManager = stateManager;
        _builderMap = _stateManager.Player.BuilderMaps["0"];
        SetAmountAllowBuildings();
        _builderMap.Event.Attach(_builderMap.BuilderMapEvent.CurrentConstructionEvent.Begin, CurrentConstructionCompleted, "UiBuildButton->Init");
        _builderMap.Event.Attach(_builderMap.BuilderMapEvent.CurrentConstructionEvent.Complete, CurrentConstructionCompleted, "UiBuildButton->Init");
        _builderMap.Event.Attach(_builderMap.BuilderMapEvent.BuildingTemplateEvent.bought, CurrentConstructionCompleted, "UiBuildButton->Init");
    }

    public void SetAmountAllowBuildings()
    {
        var amount = GetAmountAllowBuildings();

        // Only a total of exactly zero hides both badge parts. Any larger total up to 99 is shown
        // as is, and higher totals show as "99+".
        if (amount == 0)
        {
            AmountSpite.enabled = false;
            AmountLabel.enabled = false;
        }
        else
        {
            AmountSpite.enabled = true;
            AmountLabel.enabled = true;
            AmountLabel.text = amount <= 99 ? amount.ToString() : "99+";
        }
    }

    private int GetAmountAllowBuildings()
    {
        BuildingsView bw = _stateManager.Views.BuilderMapsView["0"].BuildingsView;
        BuildingTemplates templates = _builderMap.Buildings;
        int amount = 0;

        foreach (var item in bw)
        {
            // A building counts only when its first level's requirement passes, its template
            // requirement passes, and its view is marked ForShop.
            if (templates[item.Key].Levels["0"].Requirement.Check()
                && templates[item.Key].Requirement.Check()
                && item.Value.ForShop)
            {
                var selectRequirement = templates[item.Key].Requirement.GetRequirement<SelectRequirement>() as SelectRequirement;
                if (selectRequirement != null)
                {
                    LimitedResource amountResource = selectRequirement.Path.PathResult.GetResult<LimitedResource>();
                    // Adds the room still left under the limit. For example, with Limit() at 5 and
                    // a resource Amount of 3, the total grows by 2.
                    amount += (selectRequirement.Limit() - amountResource.Amount);
                }
            }
        }
        return amount;
    }

    /// <summary>
    /// Used as the handler for all three subscribed events, not only construction completion; each
    /// one recounts the badge.
    /// </summary>
    private void CurrentConstructionCompleted(CoreParams cp, assets.framework.core.events.IModelParams modelParams)
    {
        SetAmountAllowBuildings();
    }

    void OnDestroy()
    {
        // Detaches the same three events that Init attached, so this relies on Init having run
        // first to set _builderMap.
        _builderMap.Event.Detach(_builderMap.BuilderMapEvent.CurrentConstructionEvent.Begin, CurrentConstructionCompleted);
        _builderMap.Event.Detach(_builderMap.BuilderMapEvent.CurrentConstructionEvent.Complete, CurrentConstructionCompleted);
        _builderMap.Event.Detach(_builderMap.BuilderMapEvent.BuildingTemplateEvent.bought, CurrentConstructionCompleted);
    }

    #endregion
}
