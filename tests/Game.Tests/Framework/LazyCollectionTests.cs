/*
 * Checks the lazy collections. A typed collection builds one model per key in its description,
 * only once, from that key's saved data. A LazyDictionary builds, for each node, the class that
 * the node's 'type' names.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.collections;
using assets.framework.models.amounts;
using assets.framework.models.resources.staticResources;
using Xunit;

namespace Game.Tests.Framework
{
    public class LazyCollectionTests
    {
        [Fact]
        public void LazyModelsBuildEachDescribedChildOnceWithItsInitData()
        {
            var user = Fw.Player(gold: 3);
            var resources = (StaticResources)user.GetChild("static_resources");

            Assert.Equal(2, resources.Count());
            Assert.True(resources.Exist("gold"));
            Assert.False(resources.Exist("wood"));
            Assert.Same(resources["gold"], resources["gold"]);
            Assert.Equal(3, resources["gold"].Amount);
            // The keys come back with gems before gold, which is not the order the JSON lists them
            // in.
            Assert.Equal(new[] {"gems", "gold"}, new List<string>(resources.GetKeys()));
            Assert.ThrowsAny<Exception>(() => resources["wood"]);
        }

        [Fact]
        public void LazyDictionaryBuildsTheVariantThatEachNodeNames()
        {
            GameSetup.Reset();
            // The factories must be registered before the dictionary builds anything by 'type'.
            GameSetup.RegisterFactories();
            var amounts = new LazyDictionary<Amount>(Fw.Node("{'a':{'type':'simple','amount':4},'b':{'type':'range','min':2,'max':2}}"));

            Assert.IsType<SimpleAmount>(amounts["a"]);
            Assert.IsType<RangeAmount>(amounts["b"]);
            Assert.Same(amounts["a"], amounts["a"]);
            Assert.Equal(4, amounts["a"].Number(null));
            Assert.Equal(2, amounts.Count());
            Assert.False(amounts.Exist("c"));
        }
    }
}
