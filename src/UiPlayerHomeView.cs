/*
 * Init writes the PvP count label directly and asks the state manager's user collection for the
 * given user id. OnUserLoaded then fills the name label from that user's social info, and it does
 * nothing when the label or the user is missing.
 */
using Assets.game;
using Assets.game.stateManager;
using Assets.framework.models.social_connect;
using UnityEngine;

public class UiPlayerHomeView : MonoBehaviour
{
    public UILabel level;
    public UILabel name;
    public UILabel pvpCount;

    public void Init(StateManager stateManager, string userId, int countPvP)
    {
        stateManager.AllUsers.Get(userId, OnUserLoaded);
        pvpCount.text = countPvP.ToString();
    }

    private void OnUserLoaded(SocialConnect socialConnect)
    {
        if (name == null || socialConnect == null)
        {
            return;
        }

        name.text = socialConnect.SocialInfo.Name;
    }
}
