using Assets.framework.models.presents;

namespace Assets.game.Components
{
    /// <summary>
    /// The present event categories shared by the player's Presents and the views that listen to
    /// it.
    /// </summary>
    public static class PresentsCollectionProcess
    {
        public static readonly PresentEvent PresentEvent = new PresentEvent();
    }
}
