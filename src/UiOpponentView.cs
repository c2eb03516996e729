/*
 * Init writes fixed literal text into the level and name labels; it reads no other data.
 */
using Assets.framework.models.pve_maps.zones;
using Assets.game;
using Assets.game.stateManager;
using UnityEngine;

public class UiOpponentView : MonoBehaviour
{

    public UILabel level;
    public UILabel name;
    public void Init()
    {
        level.text = "45";
        name.text = "Vasya";
    }
}
