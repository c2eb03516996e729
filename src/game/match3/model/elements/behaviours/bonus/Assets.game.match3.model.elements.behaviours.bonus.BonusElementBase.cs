/*
 * Common base for bonus elements: it sets a default sprite key (the element id) and durations that
 * subclasses may overwrite, and it holds the target lists the bonus behaviours fill during
 * activation.
 */
namespace Assets.game.match3.model.elements.behaviours.bonus
{
    using System.Collections.Generic;

    using Assets.game.match3.model.events;
    using Assets.game.match3.model.events.modelParams;

    using assets.framework.core.repositories;

    public abstract class BonusElementBase : ElementBase
    {
        #region Constructors

        #region Protected fields

        /// <summary>
        /// Cell ids queued during one activation. Bomb fills this list in Process and clears it
        /// after activating them.
        /// </summary>
        protected List<int> _targets = new List<int>();

        #endregion

        protected BonusElementBase(
            string id,
            RawNode rawNode,
            ElementEvent elementEvent,
            RawNode param,
            Match3Map map,
            Match3Cell cell)
            : base(id, rawNode, elementEvent, param, map, cell)
        {
            this.SpriteKey = this.Id;
            this.CreateDuration = 0.5f;
            this.ActivateDuration = 0.3f;
        }

        #endregion

        #region Static and public properties

        public string Direction { get; protected set; }

        public string DirectionCreate { get; protected set; }

        #endregion

        #region Fields

        /// <summary>
        /// Elements hit by a bonus. Shifting fills this list and sorts it by distance before
        /// activating them.
        /// </summary>
        public List<ElementBase> BonusTargets = new List<ElementBase>();

        #endregion
    }
}
