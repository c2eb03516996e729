using assets.framework.core.repositories;
using assets.framework.models.users;

namespace assets.framework.models.requirement
{
    /// <summary>
    /// Check that all internal conditions are true
    /// example:
    /// <code>
    /// "shop" : {
    ///     "type" : "and",
    ///     "requirements" : 
    ///     {
    ///       "0" : 
    ///       {
    ///         "type" : "pveCategoryStatus",
    ///         "category" :
    ///         {
    ///           "0":"maps",
    ///           "1":"zones"
    ///         },
    ///         "amount" : 
    ///         {
    ///           "0":"0"
    ///         },
    ///         "path" :
    ///         {
    ///           "0":"mapId",
    ///           "1":"zoneId"
    ///         }
    ///       }  
    ///     }
    ///   }
    /// </code>
    /// </summary>
    internal class AndRequirement : CompositeRequirement
    {
        /// <summary>
        /// Nothing is added beyond the shared child list.
        /// </summary>
        public AndRequirement(RawNode rawNode, IUser user) : base(rawNode, user)
        {

        }

        /// <summary>
        /// Stops at the first failing child, so later children are not checked. An empty list
        /// passes.
        /// </summary>
        public override bool Check()
        {
            foreach (var requirement in Requirements)
            {
                if (!requirement.Check()) return false;
            }
            return true;
        }
    }
}
