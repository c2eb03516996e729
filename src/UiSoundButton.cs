/*
 * Toggles whether effect sounds are muted, through the state manager's sound manager, and shows
 * the on or off icon to match.
 */
using Assets.game.stateManager;
using UnityEngine;

public class UiSoundButton : MonoBehaviour
{
    public UISprite IconOn;
    public UISprite IconOff;
    private StateManager _stateManager;

    public void Init(StateManager stateManager)
    {
        _stateManager = stateManager;
    }

    public void ToggleMode()
    {
        _stateManager.SoundManager.SetMuteFxSound(!_stateManager.SoundManager.IsMuteFxSound);
    }

    private void Update()
    {
        // This runs every frame, so the icons follow the mute state even when it changes
        // elsewhere. Until Init runs, nothing here is changed.
        if (_stateManager != null)
        {
            if (_stateManager.SoundManager.IsMuteFxSound)
            {
                IconOn.gameObject.SetActive(false);
                IconOff.gameObject.SetActive(true);
            }
            else
            {
                IconOn.gameObject.SetActive(true);
                IconOff.gameObject.SetActive(false);
            }
        }
    }
}
