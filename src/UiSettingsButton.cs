/*
 * Opens the settings dialog when this object is clicked. The button's collider stays off while the
 * dialog exists and is turned back on when the dialog reports that it was destroyed.
 */
using Assets.game.Components;
using Assets.game.stateManager;
using UnityEngine;

public class UiSettingsButton : MonoBehaviour
{
    private StateManager _stateManager;

    public void Init(StateManager stateManager)
    {
        _stateManager = stateManager;
        UIEventListener.Get(gameObject).onClickCustom += OpenSettings;
    }

    public void OpenSettings(GameObject go)
    {
        OnSettingsOpen();
    }

    public void OnSettingsOpen()
    {
        UiDialogController ui = _stateManager.Display.ShowDialog("UISettingsView");
        // Turning the collider off stops clicks, so a second dialog can't be opened while this one
        // is showing.
        gameObject.GetComponent<BoxCollider>().enabled = false;
        ui.OnDestroyedDialog += OnDestroyedDialog;
    }

    private void OnDestroyedDialog()
    {
        gameObject.GetComponent<BoxCollider>().enabled = true;
    }
}
