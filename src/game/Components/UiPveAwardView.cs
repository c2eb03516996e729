/*
 * Fills one PvE award cell. It loads the icon's atlas through AssetManager from the content view
 * named by icon, sets the sprite and the amount text, and optionally resizes the cell's UIWidget
 * to backWidth. It also switches on the star placer at index amountStars, while almostGetted shows
 * GettedSprite and stops the cell's Animation.
 */
using System;
using Assets.AssetLib;
using Assets.game.match3.model;
using Assets.game.modelsView.content;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.Components
{
    public class UiPveAwardView : MonoBehaviour
    {
        public UISprite IconSprite;
        public UILabel AmountLabel;
        public UISprite GettedSprite;
        public GameObject[] StarPlacers;

        public void Init(StateManager stateManager, Match3Map map, string icon, int amount, int amountStars, int? backWidth = null, bool almostGetted = false)
        {
            GettedSprite.enabled = almostGetted;
            GetComponent<Animation>().enabled = !almostGetted;
            ContentView spriteView = stateManager.Views.ContentsView[icon];
            UnityEngine.Object uiAtlasObject = AssetManager.LoadAsset(spriteView.Atlas,
                spriteView.Path, spriteView.Extension, spriteView.Source, typeof(GameObject), obj => { }, false);
            GameObject uiAtlasGameObject = uiAtlasObject as GameObject;
           
            IconSprite.atlas = uiAtlasGameObject.GetComponent<UIAtlas>();
            IconSprite.spriteName = spriteView.Sprite;
            AmountLabel.text = amount.ToString();
            if (backWidth.HasValue)
            {
                UIWidget widget = gameObject.GetComponent<UIWidget>();
                if (widget != null)
                {
                    widget.SetDimensions(backWidth.Value, widget.height);
                }
            }
            // A star count outside 0 to Length - 1 switches on no placer; only the placer at that
            // index is activated, and the others are left as they are.
            if (amountStars >= 0 && amountStars < StarPlacers.Length)
            {
                StarPlacers[amountStars].SetActive(true);
            }
        }
    }
}
