/*
 * Shows one reward entry: the icon key is resolved to a content description, its atlas object is
 * loaded, the sprite is pointed at that atlas and sprite name, and the amount text is set.
 * UiReplayEnd creates these entries and colours their labels before calling Init.
 */
using Assets.AssetLib;
using Assets.game.stateManager;
using Assets.game.modelsView.content;
using System;
using UnityEngine;

namespace Assets.game.Components
{
    public class UiPvpAwardView : MonoBehaviour
    {
		public UISprite IconSprite;
		public UILabel AmountLabel;

		public void Init(StateManager stateManager, string icon, string amount, int? backWidth = null)
        {
            ContentView viewDescription = stateManager.Views.ContentsView[icon];

            Action<UnityEngine.Object> callback = new Action<UnityEngine.Object>(obj =>
            {
            });


            // The loaded object is used straight from the return value; the callback passed in
            // does nothing.
            UnityEngine.GameObject iconGo = AssetManager.LoadAsset(viewDescription.Atlas, viewDescription.Path, viewDescription.Extension, viewDescription.Source, typeof(UnityEngine.GameObject), callback) as UnityEngine.GameObject;

            UIAtlas iconAtlas = iconGo.GetComponent<UIAtlas>();

            IconSprite.atlas = iconAtlas;
            IconSprite.spriteName = viewDescription.Sprite;
            AmountLabel.text = amount;

            if (backWidth != null)
            {
				UIWidget widget = gameObject.GetComponent<UIWidget> ();
				if (widget != null)
				{
					widget.SetDimensions (backWidth.Value, widget.height);
				}
            }
        }
    }
}
