/*
 * Parses an offer's settings from a RawNode into read-only views. OfferView holds the action,
 * link, type, button and timer settings. It also holds one OfferOrientationView for each layout
 * present: iPad, mobile horizontal and mobile vertical. Each orientation view carries picture URLs
 * per language, in normal and sd variants, plus positions, sizes and colours as integer arrays.
 * Missing string keys become empty strings, and scalar keys take the defaults passed in.
 */
using assets.framework.core.factories;
using assets.framework.core.repositories;
using assets.framework.models.requirement;
using assets.framework.models.users;
using Assets.game.transactions.BestDeal;
using UniLinq;
using UnityEngine;

namespace Assets.game.transactions {
	/// <summary>
	/// One layout's picture URLs and element placements; the int arrays are stored as read, with no
	/// length check here.
	/// </summary>
	public class OfferOrientationView : Assets.game.modelsView.ModelView {
		/// <summary>
		/// Passes the node and user to the ModelView constructor before reading its own keys.
		/// </summary>
		public OfferOrientationView(RawNode node, IUser user) : base(node, user) {
			OfferPictureUrlUs = node.GetString("picture_url_us", string.Empty);
			OfferPictureUrlFr = node.GetString("picture_url_fr", string.Empty);
			OfferPictureUrlRu = node.GetString("picture_url_ru", string.Empty);
			SdOfferPictureUrlUs = node.GetString("sd_picture_url_us", string.Empty);
			SdOfferPictureUrlFr = node.GetString("sd_picture_url_fr", string.Empty);
			SdOfferPictureUrlRu = node.GetString("sd_picture_url_ru", string.Empty);
			// SdScale defaults to 1 when the key is absent.
			SdScale = node.GetFloat("sd_scale", 1f);
			OfferButtonActionSize = node.GetIntArray("button_action_size");
			OfferButtonActionPosition = node.GetIntArray("button_action_position");
			OfferCloseButtonPosition = node.GetIntArray("close_button_position");
			OfferOldPricePosition = node.GetIntArray("button_old_price_position");
			OfferTimePosition = node.GetIntArray("time_position");
			OfferTimeSize = node.GetInt("time_size", 0);
			OfferTimeColor = node.GetIntArray("time_color");
			OfferShadowTimeColor = node.GetIntArray("time_shadow_color");
		}

		public string OfferPictureUrlUs { get; private set; }
		public string OfferPictureUrlFr { get; private set; }
		public string OfferPictureUrlRu { get; private set; }
		public string SdOfferPictureUrlUs { get; private set; }
		public string SdOfferPictureUrlFr { get; private set; }
		public string SdOfferPictureUrlRu { get; private set; }
		public float SdScale { get; private set; }

		public int[] OfferButtonActionPosition { get; private set; }
		public int[] OfferButtonActionSize { get; private set; }
		public int[] OfferCloseButtonPosition { get; private set; }
		public int[] OfferTimePosition { get; private set; }
		public int[] OfferTimeColor { get; private set; }
		public int[] OfferShadowTimeColor { get; private set; }
		public int[] OfferOldPricePosition { get; private set; }

		public int OfferPictureUrlVersion { get; private set; }
		public int OfferTimeSize { get; private set; }
	}

	public class OfferView : Assets.game.modelsView.ModelView {
		/// <summary>
		/// Each orientation field is null unless the matching key exists in the offer node.
		/// </summary>
		public OfferOrientationView IPadOrientation;
		public OfferOrientationView MobileHorizontalOrientation;
		public OfferOrientationView MobileVerticalOrientation;
		public OfferView(RawNode node, IUser user) : base(node, user) {
			ActionId = node.GetString("action_id", string.Empty);
			OfferToUrl = node.GetString("to_url", string.Empty);
			OfferType = node.GetString("type", string.Empty);
			OfferCategory = node.GetString("category", string.Empty);
			OfferIcon = node.GetString("icon", string.Empty);
			OfferDialogPrefab = node.GetString("dialog_prefab", string.Empty);
			OfferButtonActionTypeSize = node.GetString("button_action_size_type", string.Empty);
			OfferActionButtonPrefab = node.GetString("button_action_prefab", string.Empty);
			OfferButtonActionColor = node.GetString("button_action_color", string.Empty);
			// Both flags default to false, so the old price and timer stay off unless configured.
			OfferOldPriceActive = node.GetBool("button_old_price_active", false);
			OfferTimeIsActive = node.GetBool("time_is_active", false);
			// CheckKey guards each nested node, so an absent orientation leaves its field null
			// rather than building a view from a missing node; each nested view gets the same
			// user.
			if (node.CheckKey("orientation_ipad")){
				IPadOrientation = new OfferOrientationView(node.GetNode("orientation_ipad", '/'), user);
			}
			if (node.CheckKey("orientation_mobile_horizontal")){
				MobileHorizontalOrientation = new OfferOrientationView(node.GetNode("orientation_mobile_horizontal", '/'), user);
			}
			if (node.CheckKey("orientation_mobile_vertical")){
				MobileVerticalOrientation = new OfferOrientationView(node.GetNode("orientation_mobile_vertical", '/'), user);
			}
		}

		public string ActionId { get; private set; }
		public string OfferToUrl { get; private set; }
		public string OfferType { get; private set; }
		public string OfferCategory { get; private set; }
		public string OfferIcon { get; private set; }
		public string OfferDialogPrefab { get; private set; }
		public string OfferButtonActionColor { get; private set; }
		public string OfferActionButtonPrefab { get; private set; }
		public string OfferButtonActionTypeSize { get; private set; }
		public bool OfferTimeIsActive { get; private set; }
		public bool OfferOldPriceActive { get; private set; }
	}
}
