/*
 * Converter that delegates to an inner converter chosen by the "type" of its "converter" node.
 * Initialization builds that converter through FactoryManager, stores it as the "inner_converter"
 * child and initializes it. Price, Reward and Make all forward to the inner converter. Subclasses
 * add their own Check and Source while reusing the inner price and reward, so they must call this
 * Initialization before reading Converter.
 */
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.core.repositories;
using Assets.framework.models.actions;
using Assets.framework.models.amountBuilders;
using Assets.framework.models.quests;
using assets.framework.models.rewards;
using assets.framework.models.users;

namespace Assets.framework.models.converters
{
    public class WrappedConverter : Converter
    {
        public WrappedConverter(string id, RawNode descrNode, RawNode initNode, ActionEvent actionEvent, IUser user)
            : base(id, descrNode, initNode, actionEvent, user)
        {
        }

        public Converter Converter
        {
            get
            {
                return (Converter) GetChild("inner_converter");
            }
        }

        public override PriceBuilder Price
        {
            get
            {
                return Converter.Price;
            }
        }

        public override SetAmountReward Reward
        {
            get
            {
                return Converter.Reward;
            }
        }

        public override void Make(int source)
        {
            Converter.Make(source);
        }

        public override void Initialization()
        {
            var converterNode = _descrNode.GetNode("converter");

            // The inner converter gets this converter's Id, init node and ActionEvent, so both
            // share the same event categories.
            AddChild ( "inner_converter",
                       (Converter) FactoryManager.Instance.Build<string, RawNode, RawNode, ActionEvent, IUser>( typeof (Converter),
                       converterNode.GetString ( "type" ), Id, converterNode, _initNode, ActionEvent, _user ),
                       true );
			
            Converter.Initialization();
        }
    }
}
