/*
 * Checks profile persistence: the save/load round trip, node JSON and cloning, and lenient loading
 * of unknown types with warnings. Sample builds a root holding a block with a nested block. The
 * outer block's condition holds a spell comparison and an "or" group; the inner block's condition
 * tests a tumbler for false.
 */
using System.IO;
using DalviDex.Core.Conditions;
using DalviDex.Core.Generation;
using DalviDex.Core.Model;
using DalviDex.Core.Serialization;
using Xunit;

namespace RotationMaker.Tests
{
    public class ProfileTests
    {
        private static readonly GenContext Ctx = new GenContext();

        private static RootNode Sample()
        {
            var root = new RootNode();
            var block = new ContainerNode();
            var inner = new ContainerNode();
            root.Children.Add(block);
            block.Children.Add(inner);
            var g = new ConditionGroup { Operator = "or" };
            g.Items.Add(new Comparison { Left = new BuffArg { Names = "Щит", Mode = 1 }, Operator = ">", Right = new ConstantArg { Value = 2 } });
            block.Condition.Items.Add(new Comparison { Left = new SpellStateArg { SpellId = 133 } });
            block.Condition.Items.Add(g);
            inner.Condition.Items.Add(new Comparison { Left = new TumblerArg { Tumbler = "F2" }, BoolOperator = "FALSE" });
            return root;
        }

        [Fact]
        public void ProfileSavesAndLoadsWithParentsRestored()
        {
            RootNode root = Sample();
            string path = Path.GetTempFileName();
            ProfileSerializer.Save(root, path);
            RootNode back = ProfileSerializer.Load(path);
            File.Delete(path);

            // A profile made only of known types loads without warnings.
            Assert.Empty(ProfileSerializer.LastWarnings);
            var block = (ContainerNode)back.Children[0];
            // Parent links are not read from the file; they must be rebuilt on load for nodes,
            // condition groups and their items.
            Assert.Same(back, block.Parent);
            Assert.Same(block, block.Children[0].Parent);
            var g = (ConditionGroup)block.Condition.Items[1];
            Assert.Same(g, g.Items[0].Parent);
            Assert.Same(block.Condition, g.Parent);
            Assert.Equal(root.Children[0].Condition.GetCode(Ctx), block.Condition.GetCode(Ctx));
            // A boolean TumblerArg with BoolOperator FALSE renders as its flag's 1/0 value
            // compared with 0.
            Assert.Equal("((F2Tumbler and 1 or 0) == 0)", block.Children[0].Condition.Items[0].GetCode(Ctx));
            // Default titles come back as "Профиль" for the root and "Блок" for a block.
            Assert.Equal("Профиль", back.Title);
            Assert.Equal("Блок", block.Title);
        }

        [Fact]
        public void UnknownBlocksAreDroppedAndUnknownConditionsStubbed()
        {
            const string json = @"{ 'Version': 1, 'Root': { '$type': 'RootNode', 'Children': [
                { '$type': 'OldBlock', 'Extra': { 'SpellId': 5 } },
                { '$type': 'ContainerNode',
                  'Condition': { 'Items': [
                    { '$type': 'OldCondition', 'SpellId': 7 },
                    { '$type': 'ConditionGroup', 'Items': [ { '$type': 'Comparison', 'Left': { '$type': 'OldArg' } } ] } ] },
                  'Children': [ { '$type': 'ContainerNode', 'Extra': { '$type': 'Gone', 'SpellId': 9 } } ] } ] } }";
            // The JSON is written with single quotes for readability and turned into valid JSON
            // before parsing.
            RootNode root = ProfileSerializer.FromJson(json.Replace('\'', '"'));

            var block = (ContainerNode)Assert.Single(root.Children);
            // The unknown block type is dropped from the root's children. The nested ContainerNode
            // whose Extra carries the unknown type "Gone" is removed as well, leaving the
            // surviving block childless.
            Assert.Empty(block.Children);
            // The unknown condition and the comparison whose left argument has an unknown type
            // both render as (0==1). The block's own group joins its two items with "and".
            Assert.Equal("((0==1) and ((0==1)))", block.Condition.GetCode(Ctx));
            // Warnings are collected in LastWarnings in load order, one per removed or stubbed
            // element, and LastRemoved records each removal with its details.
            Assert.Equal(3, ProfileSerializer.LastWarnings.Count);
            Assert.Contains("«OldBlock»", ProfileSerializer.LastWarnings[0]);
            Assert.Contains("«OldCondition» заменено заглушкой", ProfileSerializer.LastWarnings[1]);
            Assert.Contains("неизвестный тип «Gone»", ProfileSerializer.LastWarnings[2]);

            var removed = ProfileSerializer.LastRemoved;
            Assert.True(removed[0].Dropped);
            Assert.Equal(new[] { 5 }, removed[0].SpellIds);
            Assert.False(removed[1].Dropped);
            Assert.Equal("OldCondition", removed[1].UnknownType);
            Assert.Equal(new[] { 9 }, removed[1].SpellIds);
            Assert.Equal(2, removed[2].Elements);
        }

        [Fact]
        public void AProfileWithoutARootNodeIsRefused()
        {
            // A root that is not a RootNode is refused with InvalidDataException. NodeFromJson
            // does not stub unknown types; it lets the serializer's exception through.
            Assert.Throws<InvalidDataException>(() => ProfileSerializer.FromJson("{ \"Root\": { \"$type\": \"ContainerNode\" } }"));
            Assert.Throws<Newtonsoft.Json.JsonSerializationException>(() => ProfileSerializer.NodeFromJson("{ \"$type\": \"Nope\" }"));
        }

        [Fact]
        public void NodesGoToAndFromJsonAndClone()
        {
            var block = (ContainerNode)Sample().Children[0];
            // One copy goes through the JSON text and the other through Clone; both are checked
            // the same way below.
            var copy = (ContainerNode)ProfileSerializer.NodeFromJson(ProfileSerializer.NodeToJson(block));
            ContainerNode clone = ProfileSerializer.Clone(block);

            foreach (ContainerNode c in new[] { copy, clone })
            {
                Assert.NotSame(block, c);
                // A copy is detached from the original's parent while its own children and
                // condition items point back into the copy.
                Assert.Null(c.Parent);
                Assert.Same(c, c.Children[0].Parent);
                Assert.Same(c.Condition, c.Condition.Items[0].Parent);
                Assert.Equal(block.Condition.GetCode(Ctx), c.Condition.GetCode(Ctx));
            }
            // Node JSON carries a "$type" field with the short type name, written with a space
            // after the colon.
            Assert.Contains("\"$type\": \"BuffArg\"", ProfileSerializer.NodeToJson(block));
        }
    }
}
