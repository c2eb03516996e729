/*
 * A dialog model for a resource amount, with a description, confirm and colour-change callbacks,
 * and teardown through Destroy.
 */
using System;

namespace Assets.game.stateManager.display.DialogModel
{
    public interface IDynamicResourceDialogModel
    {
        Action<bool> OnConfirmedAction { get; set; }

        Action OnColorChangedAction { get; set; }

        int GetAmount();

        string GetDescription();

        void OnConfirm();

        void Destroy();
    }
}
