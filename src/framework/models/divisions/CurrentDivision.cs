/*
 * Holds the player's division position read from the init node. It looks up the matching Division
 * using the vertical value as a string key.
 */
using assets.framework.core.models;
using assets.framework.core.repositories;

namespace Assets.framework.models.divisions
{
	public class CurrentDivision : ModelBase
	{
		public CurrentDivision ( RawNode initNode, Divisions divisions )
		{
			Vdiv = initNode.GetInt("v_div");
			Hdiv = initNode.GetInt("h_div");
			
			// A zero v_div is treated as 1, so v_div 0 and v_div 1 both select the division keyed
			// "1".
			if ( Vdiv == 0 )
			{
				Vdiv = 1;
			}
			
			Division = divisions[Vdiv.ToString()];
		}
		
		public int Vdiv { get; private set; }
		public int Hdiv { get; private set; }

		public Division Division { get; private set; }
	}
}
