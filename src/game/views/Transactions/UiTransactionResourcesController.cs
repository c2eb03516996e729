/*
 * Keeps the food, gold and crystal labels in step with the player's resources, on mobile only.
 * Init stores the state manager; on mobile it then fills the labels once and attaches one shared
 * change handler to all three resources. OnDestroy sets a flag and detaches that handler.
 */
using assets.framework.core.events;
using assets.framework.models.resources.limitedResources;
using assets.framework.models.resources.staticResources;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Transactions
{
	public class UiTransactionResourcesController : MonoBehaviour 
	{
		public Transform CrystalsIcon;
		public UILabel CrystalsLabel;
		public Transform FoodIcon;
		public UILabel FoodLabel;
		public Transform GoldIcon;
		public UILabel GoldLabel;

	    private LimitedResource _foodResource;
	    private LimitedResource _goldResource;
	    private StaticResource _crystalsResource;

        private StateManager _stateManager;
	    private bool _isDestroyed;

	    public void Init(StateManager stateManager)
	    {
	        _stateManager = stateManager;
            InitResources();
	    }

	    private void InitResources()
	    {
	        // Off mobile the resource fields stay null and nothing is attached, which is why
	        // OnDestroy null-checks each one.
	        if (!ScreenInfo.IsMobile) return;

	        _foodResource = _stateManager.Player.LimitedResources["food"];
	        _goldResource  = _stateManager.Player.LimitedResources["gold"];
	        _crystalsResource = _stateManager.Player.StaticResources["crystals"];

			FoodLabel.text = _foodResource.Amount.ToString();
			GoldLabel.text = _goldResource.Amount.ToString();
			CrystalsLabel.text = _crystalsResource.Amount.ToString();

			_foodResource.Event.Attach(_foodResource.LimitedResourceEvent.changed, OnResourceChanged, "*UiShopView -> Init");
			_goldResource.Event.Attach(_goldResource.LimitedResourceEvent.changed, OnResourceChanged, "*UiShopView -> Init");
			_crystalsResource.Event.Attach(_crystalsResource.ResourceEvent.changed, OnResourceChanged, "*UiShopView -> Init");
	    }

	    /// <summary>
	    /// Any of the three events refreshes all three labels, because the handler does not check
	    /// which resource changed.
	    /// </summary>
	    private void OnResourceChanged(CoreParams cp, IModelParams modelParams)
		{
	        // Skips updates that arrive after OnDestroy has run.
	        if (_isDestroyed) return;
	        
            FoodLabel.text = _foodResource.Amount.ToString();
            GoldLabel.text = _goldResource.Amount.ToString();
            CrystalsLabel.text = _crystalsResource.Amount.ToString();
		}        

	    private void OnDestroy()
		{
	        _isDestroyed = true;

			// Detach uses the same event key and handler that InitResources attached.
			if (_foodResource != null) _foodResource.Event.Detach(_foodResource.LimitedResourceEvent.changed, OnResourceChanged);
            if (_goldResource != null) _goldResource.Event.Detach(_goldResource.LimitedResourceEvent.changed, OnResourceChanged);
            if (_crystalsResource != null) _crystalsResource.Event.Detach(_crystalsResource.ResourceEvent.changed, OnResourceChanged);
	    }
	}
}
