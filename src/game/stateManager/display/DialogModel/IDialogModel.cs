/*
 * Dialog models hand their display parameters over as a name-to-value dictionary.
 */
using System.Collections.Generic;

namespace Assets.game.stateManager.display.DialogModel
{
    public interface IDialogModel
    {
        Dictionary<string, object> GetParams();
    }
}
