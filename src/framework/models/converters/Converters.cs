/*
 * Keyed collection of converters. PublicFactory picks the concrete Converter subclass by the
 * "type" string of each description and builds it through FactoryManager with the key, nodes,
 * ActionEvent and user. Each converter is initialized right after being built, so its price,
 * reward and any path it resolves are ready when the collection returns it.
 */
using assets.framework.core.collections;
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.core.models;
using assets.framework.core.repositories;
using Assets.framework.models.actions;
using assets.framework.models.users;

namespace Assets.framework.models.converters
{
    public class Converters : LazyModels<Converter>
    {
        #region Constructors

        public Converters(string key, RawNode descrNode, RawNode initNode, ActionEvent modelEvent, IUser user)
            : base(key, descrNode, initNode, modelEvent, user)
        {
            ActionEvent = modelEvent;
        }

        #endregion

        #region LazyModels methods implementation

        public override Converter PublicFactory(string key, RawNode descrNode, RawNode initNode,
            IModelEvent modelEvent, IUser user)
        {
            var model =
                (Converter)
                    FactoryManager.Instance.Build<string, RawNode, RawNode, ActionEvent, IUser>(typeof (Converter),
                        descrNode.GetString("type"), key, descrNode, initNode, (ActionEvent) modelEvent, user);
            model.Initialization();
            return model;
        }

        #endregion

        public ActionEvent ActionEvent { get; private set; }
    }
}
