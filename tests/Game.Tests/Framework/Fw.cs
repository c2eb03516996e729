/*
 * Builds test input for the framework tests. JSON text is parsed into RawNode trees, and a User is
 * assembled whose children are random streams and static, renewable and limited resources. Each
 * child gets a description node and a saved-state node.
 */
using System;
using assets.framework.core.repositories;
using assets.framework.models.randoms;
using assets.framework.models.resources.limitedResources;
using assets.framework.models.resources.renewableResources;
using assets.framework.models.resources.resources;
using assets.framework.models.resources.staticResources;
using Assets.game.users;
using fastJSON;
using game.assets.framework.models.limitedResources;

namespace Game.Tests.Framework
{
    // Test data and a small player, joined the way Player joins its collections.
    internal static class Fw
    {
        // JSON written with ' for " to keep the tests readable.
        public static RawNode Node(string json)
        {
            // Because of the quote swap, the JSON text cannot contain a literal apostrophe.
            return new RawNode(JSON.Instance.Parse(json.Replace('\'', '"')));
        }

        public static double Now()
        {
            // Gives seconds since the Unix epoch in UTC, on the same scale as the energy 'ts'. A
            // test can then place that timestamp a known number of seconds in the past.
            return (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        // A player with gold and gems, energy refilling 3 every 100 s up to 10, and storage capped at 10.
        public static User Player(int gold = 50, double energyTs = 0)
        {
            var user = new User("player", null, new RawNode());
            // Each child is registered with a function that builds it. The user is passed last as
            // its parent, which is where paths start and where events bubble to.
            user.AddChild("randoms", () => new Randoms("randoms", Node("{'pve':{'type':'sin'}}"), Node("{'pve':{'value':7}}"), null, user));
            user.AddChild("static_resources", () => new StaticResources("static_resources", Node("{'gold':{},'gems':{}}"),
                Node("{'gold':{'amount':" + gold + "},'gems':{'amount':2}}"), new ResourceEvent(), user));
            user.AddChild("renewable_resources", () => new RenewableResources("renewable_resources",
                Node("{'energy':{'recovery_time':100,'recovery_step':3,'renewable_maximum':10,'maximum':20}}"),
                Node("{'energy':{'amount':2,'ts':" + energyTs.ToString(System.Globalization.CultureInfo.InvariantCulture) + "}}"),
                new ResourceEvent(), user));
            user.AddChild("limited_resources", () => new LimitedResources("limited_resources", Node("{'storage':{'maximum':10}}"),
                Node("{'storage':{'amount':8}}"), new LimitedResourceEvent(), user));
            return user;
        }

        public static StaticResource Gold(User user)
        {
            return ((StaticResources)user.GetChild("static_resources"))["gold"];
        }
    }
}
