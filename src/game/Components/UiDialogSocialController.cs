namespace Assets.game.Components
{
    /// <summary>
    /// Контроллер диалоговых окон для социальных взаимодействий
    /// </summary>
    public class UiDialogSocialController : UiDialogController
    {
        /// <summary>
        /// Clears temporary social post data before the base teardown on every destroy path.
        /// </summary>
        protected override void OnDestroyed()
        {
            StateManager.SocialPostManager.ClearTempData();
            base.OnDestroyed();
        }
    }
}
