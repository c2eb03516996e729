/*
 * Converter that adds a fixed share of a limited resource's capacity. The "percent" fraction is
 * read at construction, and the resource is resolved from "path" after the wrapped converter is
 * initialized. Source is that fraction of Maximum plus Boost.
 */
using assets.framework.core.repositories;
using Assets.framework.models.actions;
using assets.framework.models.paths;
using assets.framework.models.resources.limitedResources;
using assets.framework.models.users;

namespace Assets.framework.models.converters
{
    public class LimitedResourcePercentConverter : WrappedConverter
    {
        private readonly float _percent;

        public LimitedResourcePercentConverter(string id, RawNode descrNode, RawNode initNode, ActionEvent actionEvent, IUser user)
            : base ( id, descrNode, initNode, actionEvent, user )
        {
            _percent = descrNode.GetFloat("percent");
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
            // Allows conversion only while the whole share still fits. With Maximum 100, Boost 20
            // and percent 0.25 the cap is 120, Check needs Amount at most 90, and Source gives 30,
            // truncated toward zero.
            return LimitedResource.Amount <= (LimitedResource.Maximum + LimitedResource.Boost) * (1 - _percent);
        }

        public override int Source()
        {
            return (int) ( ( LimitedResource.Maximum + LimitedResource.Boost ) * _percent );
        }
    }
}
