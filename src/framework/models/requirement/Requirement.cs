using assets.framework.core.repositories;
using assets.framework.models.paths;
using assets.framework.models.users;
using Assets.framework.models.requirement;
using UnityEngine;

namespace assets.framework.models.requirement
{
    /// <summary>
    /// This class determines if someone has the required amount of requirement<br>
    /// example: please remove "_comment_" lines<br>
    /// "shop" : {<br>
    ///     "map" : {"id":"requirementMap", "path":{"0":"resources","1":"premium","amount":"100","type":"premium"}, "requirement" : {<br>
    ///         "_comment_" : "example requirement rule, variants:" ,<br>
    ///             "_comment_" : "your map always work" ,<br>
    ///             "_comment_" : "and - multiple", <br>
    ///             "_comment_" : "or - multiple" ,<br>
    ///             "_comment_" : "not - single",<br>
    ///             "_comment_" : "select - single",<br>
    ///         "_comment_" : "example: requires glory:100 and pvp won in defence or won in attack",<br>
    ///         "type" : "and",<br>
    ///         "requirements" : <br>
    ///         {<br>
    ///             "0":{"type":"resourceAmount",<br>
    ///                 "path":<br>
    ///                 {<br>
    ///                     "0":"pvp","1":"glory"<br>
    ///                 },<br>
    ///                 "amount":"100<br>
    ///                 "_comment_" :"place of try to do something in hardcode (buy, enhance)",<br>
    ///                 "type" : "someAction"<br>
    ///             },<br>
    ///             "1":{"type":"or",<br>
    ///                 "requirements" :<br>
    ///                 {<br>
    ///                     "0" : {"type":"pvp","result":"win"},<br>
    ///                     "1" : {"type":"pvp","result":"lose"}<br>
    ///                 }<br>
    ///             }<br>
    ///         }<br>
    /// </code>
    /// </summary>
    public class Requirement : IRequirement
    {
        protected RawNode _rawNode;
        protected IUser _user;

        /// <summary>
        /// Path is created only when the node has an initialised "path". Otherwise it stays null,
        /// and subclasses that read Path need one.
        /// </summary>
        public Requirement(RawNode rawNode, IUser user)
        {
            _user = user;
            _rawNode = rawNode;

            if (rawNode.GetNode("path", '/').IsInit())
            {
                Path = Path.Create(user, rawNode.GetNode("path", '/'));
            }
        }

        public Path Path { get; protected set; }

        /// <summary>
        /// The base rule always passes. Subclasses override it to add a condition.
        /// </summary>
        public virtual bool Check()
        {
            return true;
        }

        /// <summary>
        /// Returns the rule's "type" string, or empty when the node has none.
        /// </summary>
        public string Id()
        {
            return _rawNode.GetString("type", string.Empty);
        }


        /// <summary>
        /// Returns this rule if it is of type T, otherwise searches composite children and the
        /// inner rule of a "not".
        /// </summary>
        public IRequirement GetRequirement<T>() where T : IRequirement
        {
            if (this is T)
            {
                return this;
            }

            if (this is CompositeRequirement)
            {               
                var i = (CompositeRequirement)this;
                if (i != null)
                {
                    foreach (var requirement in i.Requirements)
                    {
                        if (requirement is T)
                        {
                            return requirement;
                        }
                        // Searches each composite child in turn and moves on to later siblings
                        // when nothing of type T is found inside it.
                        if (requirement is CompositeRequirement)
                        {
                            var found = requirement.GetRequirement<T>();
                            if (found != null)
                            {
                                return found;
                            }
                        }
                    }
                }
            }

            if (this is NotRequirement)
            {
                var i = (NotRequirement)this;
                if (i != null)
                {
                    return i.Requirement().GetRequirement<T>();
                }
            }
            return null;
        }
    }
}
