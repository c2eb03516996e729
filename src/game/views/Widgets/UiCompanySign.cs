/*
 * On Awake, picks the Russian logo sprite when the localization language is "RUSSIAN" and the
 * English one otherwise.
 */
using Assets.game.logger;
using UnityEngine;

namespace Assets.game.views.Widgets
{
    public class UiCompanySign : MonoBehaviour
    {
        public UISprite CompanyNameSprite;

        void Awake()
        {
            CompanyNameSprite.spriteName = Localization.language == "RUSSIAN" ? "Logo_RUS" : "Logo_ENG";
        }
    }
}
