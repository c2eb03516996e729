/*
 * Converter that fills a limited resource up to its cap. After the wrapped converter is set up,
 * Initialization resolves the LimitedResource from the "path" node. Source is the free room left
 * under Maximum plus Boost, and Check allows a conversion only while that room is positive.
 */
using assets.framework.core.events;
using assets.framework.core.models;
using assets.framework.core.repositories;
using Assets.framework.models.actions;
using Assets.framework.models.amountBuilders;
using assets.framework.models.paths;
using Assets.framework.models.quests;
using assets.framework.models.resources.limitedResources;
using assets.framework.models.users;

namespace Assets.framework.models.converters
{
    public class LimitedResourceFillConverter : WrappedConverter
    {
        public LimitedResourceFillConverter(string id, RawNode descrNode, RawNode initNode, ActionEvent actionEvent, IUser user)
            : base ( id, descrNode, initNode, actionEvent, user )
        {
        }

        public LimitedResource LimitedResource { get; private set; }

        public override void Initialization()
        {
            base.Initialization();
            
            Path path = Path.Create ( _user, _descrNode.GetNode ( "path", '/' ),
                                      ( assets.framework.models.randoms.Randoms ) _user.GetChild ( "randoms" ) );
            
            LimitedResource = path.PathResult.GetResult<LimitedResource>();
        }

        public override bool Check()
        {
            return LimitedResource.Maximum + LimitedResource.Boost - LimitedResource.Amount > 0;
        }

        public override int Source()
        {
            // Example: Maximum 100, Boost 20 and Amount 90 give a source of 30; with Amount 120
            // the source is 0 and Check is false.
            return LimitedResource.Maximum + LimitedResource.Boost - LimitedResource.Amount;
        }
    }
}
