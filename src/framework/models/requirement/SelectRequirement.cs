/*
 * Chooses one child requirement by the current amount of the resource the path points at, and uses
 * that amount as the key into the requirements node. Check passes when no child exists for that
 * amount and otherwise defers to the child. Limit scans the numeric keys upward to find the first
 * amount at which the chosen child would fail.
 */
using assets.framework.core.factories;
using assets.framework.core.repositories;
using assets.framework.models.requirement;
using assets.framework.models.resources.limitedResources;
using assets.framework.models.resources.resources;
using assets.framework.models.users;
using Assets.framework.models.requirement;
using System.Collections.Generic;

namespace Assets.framework.models.requirement
{
    /// <summary>
    /// This requirement help build rules (route) by the same identifier<br>
    /// example:
    /// <code>
    ///  "shop": {
    ///    "type": "select",
    ///    "requirements":
    ///    {
    ///      "0": {
    ///        "type": "cdReduce",
    ///        "amount": 10,
    ///        "path":
    ///        {
    ///          "0": "resources",
    ///          "1": "premium",
    ///          "maximum": 330,
    ///          "amount": 0
    ///        }
    ///      },
    ///      "1": { // Keys fetching by amount of resources from path
    ///        "type": "cdReduce",
    ///        "amount": 30,
    ///        "path": {
    ///          "0": "resources",
    ///          "1": "premium",
    ///          "maximum": 330,
    ///          "amount": 4
    ///        }
    ///      }  
    ///    }
    ///  }
    /// </code>
    /// </summary>
    public class SelectRequirement : global::assets.framework.models.requirement.Requirement 
    {

        public RawNode Requirements { get; private set; }

        public SelectRequirement(RawNode rawNode, IUser user) 
            : base(rawNode, user)
        {
            Requirements = rawNode.GetNode("requirements", '/');
        }


        /// <summary>
        /// Builds a fresh requirement through the factory on every call, or returns null when the
        /// node has no such key.
        /// </summary>
        public IRequirement GetItem(string key)
        {
            return Requirements.CheckKey(key) ? FactoryManager.Instance.Build<global::assets.framework.models.requirement.Requirement>(Requirements.GetNode(key, '/'), this._user) : null;
        }

        public override bool Check()
        {
            // With a path amount of 4, the child under key 4 decides; an amount that has no key
            // passes.
            var resource = (IResource)Path.PathResult.Result;
            var internalRequirement = GetItem(resource.Amount.ToString());
            return internalRequirement == null  || internalRequirement.Check();
        }

        public IRequirement CurrentRequirement()
        {
            var resource = (IResource)Path.PathResult.Result;
            var internalRequirement = GetItem(resource.Amount.ToString());
            return internalRequirement;
        }


        // Stands for amount of resource
        public int Limit()
        {
            var currentResource = (LimitedResource)Path.PathResult.Result;

            // Keys are parsed to int so they sort numerically rather than as strings; a
            // non-numeric key throws FormatException.
            var keys = new SortedDictionary<int, object>();
            foreach (var keyNode in Requirements.Dictionary)
            {
                keys.Add(int.Parse(keyNode.Key), keyNode.Value);
            }
            foreach (var key in keys)
            {
                var amount = key.Key;
                // Keys below the current amount are skipped. With keys 0 and 4 and an amount of 2,
                // only key 4 is checked, and 4 is returned if its child fails.
                if (currentResource.Amount <= amount)
                {
                    if (!GetItem(key.Key.ToString()).Check())
                    {
                        return amount;
                    }
                }
            }

            // When no child fails, the limit is the resource's full capacity, its maximum plus its
            // boost.
            return currentResource.Maximum + currentResource.Boost;
        }
    }
}
