using assets.framework.core.factories;
using assets.framework.core.repositories;
using assets.framework.models.requirement;
using assets.framework.models.users;
using Assets.framework.models.requirement;

namespace Assets.framework.models.requirement
{
    /// <summary>
    /// Check that internal condition is false
    /// example:
    /// <code>
    /// "shop" : {<br>
    ///     "type" : "not",<br>
    ///     "requirement" : {<br>
    ///       {<br>
    ///         "type" : "pveCategoryStatus",<br>
    ///         "category" :<br>
    ///         {<br>
    ///           "0":"maps",<br>
    ///           "1":"zones"<br>
    ///         },<br>
    ///         "amount" : <br>
    ///         {<br>
    ///           "0":"0"<br>
    ///         },<br>
    ///         "path" :<br>
    ///         {<br>
    ///           "0":"mapId",<br>
    ///           "1":"zoneId"<br>
    ///         }<br>
    ///       }<br>  
    ///     }<br>
    ///   }<br>
    /// </code>
    /// </summary>
    public class NotRequirement : global::assets.framework.models.requirement.Requirement
    {
        private readonly IRequirement _requirement;


        /// <summary>
        /// The single inner rule is built by the factory from the "requirement" node, so its "type"
        /// picks the class.
        /// </summary>
        public NotRequirement(RawNode rawNode, IUser user)
            : base(rawNode, user)
        {
            _requirement = FactoryManager.Instance.Build<global::assets.framework.models.requirement.Requirement>(rawNode.GetNode("requirement", '/'), user);
        }

        /// <summary>
        /// Inverts the inner result. A "not" over a rule that always passes therefore always fails.
        /// </summary>
        public override bool Check()
        {
            return !_requirement.Check();
        }

        /// <summary>
        /// Exposes the inner rule so GetRequirement can search through a negation.
        /// </summary>
        public IRequirement Requirement()
        {
            return _requirement;
        }
    }
}
