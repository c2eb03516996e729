/*
 * Reads a best-deal entry's text and a background colour stored as four dot-separated byte values
 * in red, green, blue, alpha order.
 */
using assets.framework.core.repositories;
using UniLinq;
using UnityEngine;

namespace Assets.game.transactions.BestDeal {
	public class BestdealView {
		public BestdealView(RawNode rawNode) {
			Text = rawNode.GetString("text", string.Empty);
			var backgroundColorRaw = rawNode.GetString("background_color", string.Empty);
			var color32Bytes = backgroundColorRaw.Split('.').Select(x => System.Convert.ToByte(x)).ToArray();
			BackgroundColor = new Color32(color32Bytes[0], color32Bytes[1], color32Bytes[2], color32Bytes[3]);
		}

		public string Text { get; private set; }
		public Color32 BackgroundColor { get; private set; }
	}
}
