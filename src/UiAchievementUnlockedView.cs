/*
 * Holds an unlocked achievement's name label and destroys its own object on request.
 */
using UnityEngine;

public class UiAchievementUnlockedView : MonoBehaviour {
	public UILabel NameLabel;

	public void DoDestroy() {
		Destroy(gameObject);
	}
}
