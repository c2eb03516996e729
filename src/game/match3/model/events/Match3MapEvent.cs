/*
 * Map-level event categories. Cell events, and through them element events, nest under Match3Cell.
 * There are categories for map creation, timer ticks, shift animation, turn phases, turn start and
 * end, step changes, game over and battle outcomes, boosters, interaction, combination hints,
 * rebuild and continue. Every key is "Match3MapEvent_" plus a name.
 */
using assets.framework.core.events;

namespace Assets.game.match3.model.events
{
    public class Match3MapEvent : IModelEvent
    {
        /// <summary>
        /// Nesting gives one reachable path for every level, from map to cell to element.
        /// </summary>
        public Match3CellEvent Match3Cell = new Match3CellEvent();

        public EventCategory createMap= new EventCategory("Match3MapEvent_createMap");
		public EventCategory timerTick = new EventCategory("Match3MapEvent_timerTick");

        public EventCategory shiftAnimation = new EventCategory("Match3MapEvent_shiftAnimation");


        /// <summary>
        /// Six step categories (preaction, exchange, interaction, harvesting, bonus, cooldown), one
        /// per named phase of a turn.
        /// </summary>
        public EventCategory preactionStep = new EventCategory("Match3MapEvent_preactionStep");
        public EventCategory exchangeStep = new EventCategory("Match3MapEvent_exchangeStep");
        public EventCategory interactionStep = new EventCategory("Match3MapEvent_interactionStep");
        public EventCategory harvestingStep = new EventCategory("Match3MapEvent_harvestingStep");
        public EventCategory bonusStep = new EventCategory("Match3MapEvent_bonusStep");
        public EventCategory cooldownStep = new EventCategory("Match3MapEvent_cooldownStep");

        public EventCategory startTurn= new EventCategory("Match3MapEvent_startTurn");
        public EventCategory endTurn = new EventCategory("Match3MapEvent_endTurn");
        public EventCategory changeSteps = new EventCategory("Match3MapEvent_changeSteps");
        /// <summary>
        /// The key string is spelled "Match3MapEvent_gameower", unlike the field name, so listeners
        /// matching by string must use that spelling.
        /// </summary>
        public EventCategory gameover = new EventCategory("Match3MapEvent_gameower");
        public EventCategory showIterationsRecord = new EventCategory("Match3MapEvent_showIterationsRecord");
		/// <summary>
		/// Battle end has its own general, won and failed categories; battleGameover is the one
		/// whose payload fields match BattleGameOverParams.
		/// </summary>
		public EventCategory battleGameover = new EventCategory("Match3MapEvent_battleGameover");
		public EventCategory battleWon = new EventCategory("Match3MapEvent_battleWon");
		public EventCategory battleFailed = new EventCategory("Match3MapEvent_battleFailed");

		public EventCategory boosterUse=new EventCategory("Match3MapEvent_boosterUse");
        public EventCategory interact=new EventCategory("Match3MapEvent_interact");

        public EventCategory showCombinations=new EventCategory("Match3MapEvent_showCombinations");

        /// <summary>
        /// The rebuild event is the one whose payload shape matches RebuildParams, with its old and
        /// new element lists.
        /// </summary>
        public EventCategory rebuild=new EventCategory("Match3MapEvent_rebuild");

        public EventCategory continueGame=new EventCategory("Match3MapEvent_continueGame");

        public Match3MapEvent()
        {
        }
    }
}
