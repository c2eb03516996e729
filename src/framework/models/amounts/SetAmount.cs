/*
 * Supplies an integer amount picked at random from a fixed list of values read from the "elements"
 * array of the description node.
 */
using assets.framework.core.repositories;
using assets.framework.models.randoms;

namespace assets.framework.models.amounts
{
    public class SetAmount : Amount
    {
        private readonly int[] _row;

        public SetAmount(RawNode rawNode) : base(rawNode)
        {
            _row = rawNode.GetIntArray("elements");
        }

        public int[] Amounts
        {
            // Hands out a clone so callers cannot change the stored list through the returned
            // array.
            get { return (int[]) _row.Clone(); }
        }

        public override int Number(Randoms randoms)
        {
            // Uses the random stream keyed by this amount's _id to draw an index, then returns the
            // element at that index.
            return _row[randoms[_id].GetInt(_row.Length)];
        }
    }
}
