/*
 * A named random source whose state lives in a RandomModel. The factory builds that model lazily
 * from the description's "type" and the init node, and this wrapper only forwards calls to it.
 */
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.core.repositories;
using assets.framework.models.users;
using assets.framework.core.models;

namespace assets.framework.models.randoms
{
    public class Random : LazyModel<RandomModel>
    {
        public Random(string id, RawNode descrNode, RawNode initNode, RandomEvent randomEvent, IUser user) : base(id, descrNode, initNode, randomEvent, user)
        {
            _descrNode = descrNode;
        }

        public override void Initialization()
        {
        }

        public double GetDouble(bool incSeed)
        {
            return Model.GetDouble(incSeed);
        }

        /// <summary>
        /// Unlike the model's default, recalculate defaults to true here, so each call advances the
        /// seed before drawing.
        /// </summary>
        public int GetInt(int max, bool recalculate = true)
        {
            return Model.GetInt(max, recalculate);
        }

        public int FromRange(int max, int min = 0)
        {
            // Always advances the seed, as the model's FromRange does.
            return Model.FromRange(max, min);
        }

        public int GetSeed()
        {
            return Model.Seed;
        }

        protected override RandomModel Factory()
        {
            return FactoryManager.Instance.Build<RandomModel>(_descrNode.GetString("type", string.Empty), _initNode);
        }
    }

    public class RandomEvent : IModelEvent { }
}
