/*
 * Resolves a swap of a shifting element with a simple element. Check accepts the pair in either
 * order. Process swaps the elements and then hands the element now in cell and the one now in
 * cellActivator to Shifting.SimpleShiftingInteraction, which does the rest.
 */
using assets.framework.core.repositories;
using Assets.game.match3.model.elements.behaviours.bonus;

namespace Assets.game.match3.model.elements.InteractionVariants
{
	public class SimpleShiftingInteraction : InteractionBase
	{
		#region Constructor
		public SimpleShiftingInteraction (
			string id,
			RawNode rawNode,
			Match3Map map
		) : base (
            id,
            rawNode,
            map
		)
		{
        }
		#endregion Constructor
		#region Logick
		public override bool Check (Match3Cell cell, Match3Cell cellActivator) {

            if (!base.Check(cell, cellActivator))
            {
                return false;
            }

			// Either cell may hold the shifting element as long as the other holds a simple one.
			return Map.IsTypeOf (cell, "shifting") && Map.IsSimple (cellActivator) ||
				Map.IsTypeOf (cellActivator, "shifting") && Map.IsSimple (cell);


        }

		public override void Process (Match3Cell cell, Match3Cell cellActivator){

			base.Process(cell, cellActivator);

			ElementBase buffer = cell.Element;

			cell.SetElement (cellActivator.Element);
			cellActivator.SetElement (buffer);

            // Elements are passed in their post-swap positions, cell's first.
            Shifting.SimpleShiftingInteraction(Map, cell.Element, cellActivator.Element);
        }
		#endregion Logick
	}
}
