/*
 * Fills the player's level, name and experience-bar widgets with fixed values when Init runs.
 */
using UnityEngine;

// параметры плейера - опыт - уровень 
public class UiPlayerView : MonoBehaviour
{
    public UILabel level;
    public UILabel name;
    public UISprite fillExpirience;

    public UiPlayerView()
    {
    }

    /// <summary>
    /// All three fields must be assigned beforehand.
    /// </summary>
    public void Init()
    {
        level.text = "45";
        name.text= "Vasya";
        // fillAmount spans 0 to 1, so 0.5 shows half.
        fillExpirience.fillAmount = 0.5f;
    }
}
