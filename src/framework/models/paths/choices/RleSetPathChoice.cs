/*
 * Picks one of several path strings at random, weighted by integers read as ["path", weight] pairs
 * from the "elements" array. It then resolves the chosen path with the same Random.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.repositories;
using assets.framework.models.randoms;
using assets.framework.models.users;
using Random = assets.framework.models.randoms.Random;

namespace assets.framework.models.paths.choices {
    public class RleSetPathChoice : PathChoice {
        /// <summary>
        /// The sum of all weights, which is the range the draw is taken over.
        /// </summary>
        private readonly int _len;
        private readonly List<object[]> _list = new List<object[]>();

        public RleSetPathChoice(RawNode rawNode, IUser user) : base(rawNode, user) {
            List<object> list = rawNode.GetNode("elements").Array;
            foreach (object arr in list) {
                List<object> tuple = (List<object>) arr;
                object[] obj = new object[] {tuple[0], Convert.ToInt32(tuple[1])};
                _list.Add(obj);
            }
            foreach (object[] tuple in _list) {
                _len += (int) tuple[1];
            }
        }

        public override Path GetPath(Randoms randoms) {
            Random random = randoms[_id];
            int rand = random.GetInt(_len, true);
            int current = 0;
            // Each entry owns a run of values as long as its weight. With weights 2 and 3, draws 0
            // and 1 pick the first path and draws 2 to 4 pick the second. A draw outside 0 to
            // _len-1 matches no run and reaches the exception.
            foreach (object[] tuple in _list) {
                if (rand >= current && rand < current + (int) tuple[1]) {
                    return Path.Create(_user, (string) tuple[0], random);
                }
                current += (int) tuple[1];
            }
            throw new Exception("FromRleList error");
        }
    }
}
