/*
 * Checks events on a test player. A change raised by a resource reaches handlers attached higher
 * up, together with the resource's path from the player and its old and new amounts. A handler
 * hears only the category it was attached to, and nothing once it is detached.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.events;
using assets.framework.models.resources.resources;
using assets.framework.models.resources.staticResources;
using Assets.game.users;
using Xunit;

namespace Game.Tests.Framework
{
    public class EventTests
    {
        [Fact]
        public void AChangeBubblesUpToThePlayerWithItsPathAndParams()
        {
            var user = Fw.Player();
            var resources = (StaticResources)user.GetChild("static_resources");
            StaticResource gold = resources["gold"];
            var heard = new List<string>();
            user.Event.Attach(resources.ResourceEvent.changed, (cp, param) =>
            {
                var change = (ResourcesParams)param;
                // Gold starts at 50 in Fw.Player, so the increment of 5 below is reported as
                // 50->55 under the path from the player.
                heard.Add(cp.stack.GetPathString() + " " + change.OldAmount + "->" + change.Amount);
                Assert.Same(gold, cp.stack.GetSelf<StaticResource>());
                Assert.Same(user, cp.stack.Get<User>());
            }, "test");

            gold.Increment(5);

            Assert.Equal(new[] {"static_resources.gold 50->55"}, heard);
            Assert.Same(user, gold.GetParent<User>());
        }

        [Fact]
        public void HandlersHearOnlyTheirOwnCategoryAndNothingAfterDetach()
        {
            var user = Fw.Player();
            var other = new EventCategory("other");
            var calls = 0;
            var otherCalls = 0;
            Action<CoreParams, IModelParams> handler = (cp, param) => calls++;
            var resources = (StaticResources)user.GetChild("static_resources");
            resources.Event.Attach(resources.ResourceEvent.changed, handler, "test");
            // This handler is attached to a category that nothing here raises, so its counter has
            // to stay at zero.
            resources.Event.Attach(other, (cp, param) => otherCalls++, "test");

            resources["gems"].Increment(1);
            // The first increment reaches the handler, and detaching it before the second
            // increment leaves the count at 1.
            resources.Event.Detach(resources.ResourceEvent.changed, handler);
            resources["gems"].Increment(1);

            Assert.Equal(1, calls);
            Assert.Equal(0, otherCalls);
        }
    }
}
