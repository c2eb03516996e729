/*
 * Counts how often each building key is added: the first Add of a key stores 1 and later ones
 * increment it. Adding "a" twice and "b" once gives a=2 and b=1.
 */
using System.Collections.Generic;
using assets.framework.core.models;

namespace Assets.game.views.Widgets.UiPvpResourceView
{
    public class CrushedBuildings : ModelBase
    {
        public CrushedBuildings()
        {
            Buildings = new Dictionary<string, int>();
        }

        public Dictionary<string, int> Buildings { get; private set; }

        public void Add(string building)
        {
            if (!Buildings.ContainsKey(building))
            {
                Buildings[building] = 1;
            }
            else
            {
                Buildings[building]++;
            }
        }
    }
}
