using Assets.game.bundles.repositories;

namespace Assets.game.bundles.composite
{
    /// <summary>
    /// Placeholder composite resource with nothing to load: both progress values are always 1, and
    /// it becomes complete only when ForceComplete is called.
    /// </summary>
    public class Fake : CompositeResource
    {
        public Fake() 
            : base(null, null)
        {
            // Drops the base progress checker; none of the empty hooks below uses it.
            _progressChecker = null;
        }

        /// <summary>
        /// Stays false until ForceComplete, unlike the constant progress values.
        /// </summary>
        public override bool IsComplete { get; protected set; }

        public override float LoadingProgress
        {
            get
            {
                return 1f;
            }
        }

        public override float UnpackProgress
        {
            get
            {
                return 1f;
            }
        }

        public void ForceComplete()
        {
            IsComplete = true;
        }

        protected override void OnLoadWWW()
        {
        }

        protected override void OnFinalUnload()
        {
        }

        protected override void OnTryUnload()
        {
        }
    }
}
