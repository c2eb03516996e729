/*
 * Checks RawNode, the wrapper over parsed JSON. It covers path lookups through objects and arrays,
 * the shared empty node that stands for anything missing or null, getters that convert types and
 * take defaults, and Concatenate writing into nodes that share their data.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;
using Xunit;

namespace Game.Tests.Framework
{
    public class RawNodeTests
    {
        [Fact]
        public void PathsReachNestedObjectsAndArrayItems()
        {
            var root = Fw.Node("{'a':{'b':{'c':'x'}},'list':[10,20,{'k':'v'}]}");

            // Paths are split on '/', given explicitly here and used by default in the calls
            // below.
            RawNode b = root.GetNode("a/b", '/');
            Assert.Equal("b", b.Key);
            Assert.Equal("x", b.GetString("c"));
            Assert.Equal("x", root.GetNode("a/b/c").Value);
            Assert.Equal("v", root.GetNode("list/2").GetString("k"));
            // Whole numbers come from the parser as long, which is why the expected value is 20L.
            Assert.Equal(20L, root.GetNode("list").GetNode(1).Value);
            Assert.Equal(3, root.GetNode("list").Array.Count);
            Assert.True(root.GetNode("a").CheckKey("b"));
        }

        [Fact]
        public void MissingNodesAreTheEmptyNodeAndGettersFallBackToTheirDefaults()
        {
            var root = Fw.Node("{'a':{'n':null}}");

            // A missing key, a null value and an out-of-range index all give the same shared
            // emptyNode.
            Assert.Same(RawNode.emptyNode, root.GetNode("a/zz"));
            Assert.Same(RawNode.emptyNode, root.GetNode("a/n"));
            Assert.Same(RawNode.emptyNode, root.GetNode("list").GetNode(5));
            Assert.False(RawNode.emptyNode.IsInit());
            Assert.False(root.CheckKey("zz"));
            Assert.Equal(string.Empty, root.GetString("zz"));
            Assert.Equal("d", root.GetString("zz", "d"));
            // The default applies to a key whose value is null, just as it does to a missing key.
            Assert.Equal(3, root.GetNode("a").GetInt("n", 3));
            Assert.True(RawNode.emptyNode.GetBool("x", true));
            Assert.Empty(root.GetIntArray("zz"));
            Assert.Empty(root.GetStringArray("zz"));
            Assert.Empty(RawNode.emptyNode.Dictionary);
        }

        [Fact]
        public void GettersConvertParsedNumbersStringsAndFlags()
        {
            var node = Fw.Node("{'n':5,'f':1.5,'big':5000000000,'s':'7','t':true,'one':'1','ints':[1,2,3],'fs':[0.5,2],'names':['a','b'],'longs':[5000000000]}");

            Assert.Equal(5, node.GetInt("n"));
            // The getters convert where they can: the string "7" reads as an int, the number 5 as
            // the string "5", and "1" as true.
            Assert.Equal(7, node.GetInt("s"));
            Assert.Equal(1.5f, node.GetFloat("f"));
            Assert.Equal(1.5, node.GetDouble("f"));
            // 5000000000 is beyond the int range, and GetLong reads it whole.
            Assert.Equal(5000000000L, node.GetLong("big"));
            Assert.Equal("5", node.GetString("n"));
            Assert.True(node.GetBool("t"));
            Assert.True(node.GetBool("one"));
            Assert.Equal(new[] {1, 2, 3}, node.GetIntArray("ints"));
            Assert.Equal(new[] {0.5f, 2f}, node.GetFloatArray("fs"));
            Assert.Equal(new[] {"a", "b"}, node.GetStringArray("names"));
            Assert.Equal(new[] {"a", "b"}, node.GetNode("names").GetStringArray());
            Assert.Equal(new[] {5000000000L}, node.GetLongArray("longs"));
        }

        [Fact]
        public void ChildNodesShareTheirValuesAndConcatenateWritesIntoThem()
        {
            var map = new RawNode(new Dictionary<string, object> {{"12", new Dictionary<string, object> {{"element", "tower"}}}});

            // The node returned by GetNode shares its dictionary with the map, so the merged
            // "decal" lands in the map itself.
            map.GetNode("12").Concatenate(new RawNode(new Dictionary<string, object> {{"decal", "grass"}}));
            // An array node holding a key and a value merges as that pair, which adds the key
            // "13".
            map.Concatenate(new RawNode(new object[] {"13", new Dictionary<string, object> {{"element", "wall"}}}));

            Assert.Equal("grass", map.GetNode("12").GetString("decal"));
            Assert.Equal("tower", map.GetNode("12").GetString("element"));
            Assert.Equal("wall", map.GetNode("13").GetString("element"));
            var keys = new List<string>();
            foreach (KeyValuePair<string, RawNode> pair in map)
            {
                keys.Add(pair.Key + "=" + pair.Value.GetString("element"));
            }
            // Enumeration yields pairs of key and child node, here in the order the keys were
            // added.
            Assert.Equal(new[] {"12=tower", "13=wall"}, keys);
        }
    }
}
