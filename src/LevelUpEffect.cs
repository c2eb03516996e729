/*
 * Sets a localized level-up caption and the given level plus one on paired front and back text
 * meshes, and destroys the object on request after invoking OnDestoyedObject if set.
 */
using UnityEngine;
using System;

public class LevelUpEffect : MonoBehaviour
{
    public TextMesh LevelUpText;
    public TextMesh LevelUpTextBack;
    public TextMesh LevelAmount;
    public TextMesh LevelAmountBack;

    public Action OnDestoyedObject;

    public void Init(int levelAmount)
    {
        LevelUpTextBack.text =
			LevelUpText.text = Localization.Get("ui-level_up");
        LevelAmount.text =
            LevelAmountBack.text = (levelAmount + 1).ToString();
    }

    public void DestroyObject()
    {
        if (OnDestoyedObject != null)
        {
            OnDestoyedObject();
        }
        Destroy(gameObject);
    }
}
