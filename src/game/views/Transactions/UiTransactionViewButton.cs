/*
 * Base for a resource button in the transaction view, holding its sprites and the ResourceId that
 * subclasses use for lookup.
 */
using Assets.game.modelsView.resources;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Transactions
{
	public class UiTransactionViewButton : MonoBehaviour
	{
		public UISprite Background;
		public UISprite Icon;
		public string ResourceId;
		public bool SaveColor;
        public UISprite ActiveSpriteMobile;
        public UISprite InactiveSpriteMobile;

	    /// <summary>
	    /// Returns null here; each subclass overrides it to look up ResourceId in one resource-view
	    /// collection.
	    /// </summary>
	    virtual public ResourceView ResourceView(StateManager stateManager)
	    {
	        return null;
	    }
	}
}
