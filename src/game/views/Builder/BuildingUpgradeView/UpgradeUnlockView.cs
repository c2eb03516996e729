/*
 * Abstract base for upgrade-unlock panels: subclasses fill themselves in Init, and OnHide does
 * nothing unless overridden.
 */
using Assets.game.stateManager;
using Assets.game.views.Builder.Buildings;
using UnityEngine;

namespace Assets.game.views.Builder.BuildingUpgradeView
{
    public abstract class UpgradeUnlockView : MonoBehaviour
    {
        public abstract void Init(StateManager stateManager, UiBuildingView buildingView);

        public virtual void OnHide()
        {
        }
    }
}
