/*
 * Flips the sound manager's music mute flag on ToggleMode and shows the on or off icon to match.
 * Init must supply the state manager first; until then Update does nothing and ToggleMode has
 * nothing to call.
 */
using Assets.game.Components.ResourcesLoad;
using Assets.game.stateManager;
using UnityEngine;

using Assets.game.views.Buttons;

public class UiMusicButton : MonoBehaviour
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
        _stateManager.SoundManager.SetMuteSound(!_stateManager.SoundManager.IsMuteSound);
    }

    /// <summary>
    /// The icons are set from SoundManager.IsMuteSound every frame, so they follow the flag no
    /// matter who changes it.
    /// </summary>
    void Update()
    {
        if (_stateManager != null)
        {
            if (_stateManager.SoundManager.IsMuteSound)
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
