/*
 * Loads the fixed battle character "angry_neeson52" as a 118-pixel avatar under AvatarPlacer,
 * building its image address from the resources image URL plus the character's avatar path.
 */
using UnityEngine;

namespace Assets.game.views.Widgets
{
    public class TutorialAvatarController : MonoBehaviour
    {
        public GameObject AvatarPlacer;

        public void Init(Assets.game.stateManager.StateManager stateManager)
        {
			var brainy = stateManager.Views.CharactersView.BattleCharacters["angry_neeson52"];
			if (AvatarPlacer != null)
			{
				UiAvatarView avatar = stateManager.Display.AddChild(AvatarPlacer, "ui_avatar_view").GetComponent<UiAvatarView>();
				if (avatar != null)
				{
					avatar.Init(stateManager, 118, 118, false, 118);
			        avatar.Load(stateManager.Display.ResourcesImageUrl + brainy.AvatarPath, 1);
				}
			}
		}
    }
}
