/*
 * Exercises the Reflector path evaluator and its tokenizer against a shared Order graph. Paths
 * name members without regard to case, step into lists, arrays and dictionaries with brackets, and
 * call methods with arguments. GetValue reads a path, SetValue writes through one, and Format and
 * Format_Json splice path values into templates. Each test builds a fresh Sample because several
 * calls create or replace objects along the path.
 */
using System.Collections.Generic;
using System.Text;
using Tortador.Taldeto.Sdk.Utility;
using Xunit;

namespace Tests
{
    public class ReflectorTests
    {
        /// <summary>
        /// A self-referencing model: Parent, Orders, Archive and Map let paths nest to any depth,
        /// and Join gives a method that can be called inside a path.
        /// </summary>
        public class Order
        {
            public string Name { get; set; }
            public int Count { get; set; }
            public Order Parent { get; set; }
            public List<Order> Orders { get; set; } = new List<Order>();
            public Order[] Archive { get; set; }
            public Dictionary<string, object> Map { get; set; } = new Dictionary<string, object>();
            public Order Join(string a, string b) => new Order { Name = a + b };
        }

        /// <summary>
        /// Orders holds counts 1 and 2, Archive holds one Order named old, and Map key k holds an
        /// Order named mapped; Parent stays null so tests can watch it get created.
        /// </summary>
        static Order Sample() => new Order
        {
            Name = "main", Count = 7,
            Orders = { new Order { Count = 1 }, new Order { Count = 2 } },
            Archive = new[] { new Order { Name = "old" } },
            Map = { ["k"] = new Order { Name = "mapped" } },
        };

        [Fact]
        public void GetValueFollowsListAndArrayIndexersIgnoringCaseAndFormatsANullListAsEmpty()
        {
            var o = Sample();
            // Member names match regardless of case, so orders[1] is the second item, whose Count
            // is 2.
            Assert.Equal(2, Reflector.GetValue(o, "orders[1].COUNT"));
            Assert.Equal("old", Reflector.GetValue(o, "Archive[0].Name"));
            // An index past the end of the list reads as null instead of throwing.
            Assert.Null(Reflector.GetValue(o, "Orders[5]"));
            o.Orders = null;
            // With the list null, the placeholder resolves to nothing and Format inserts empty
            // text, leaving only the literal none.
            Assert.Equal("none", Reflector.Format("none{Orders[0].Name}", o));
        }

        [Fact]
        public void GetValueReadsDictionaryKeysAndMissingKeyIsNull()
        {
            Assert.Equal("mapped", Reflector.GetValue(Sample(), "Map[k].Name"));
            // A missing dictionary key reads as null, and the remaining .Name step does not raise
            // an error.
            Assert.Null(Reflector.GetValue(Sample(), "Map[none].Name"));
        }

        [Fact]
        public void GetValueCallsMethodsWithVariablesSubstituted()
        {
            var vars = new Dictionary<string, object> { ["x"] = new Order { Name = "var" } };
            // Arguments that name no variable are passed as literal strings, so Join(a,b) builds
            // an Order named ab.
            Assert.Equal("ab", Reflector.GetValue(Sample(), "Join(a,b).Name"));
            // x.Name is resolved against vars first, giving var, which Join then concatenates with
            // the literal b.
            Assert.Equal("varb", Reflector.GetValue(Sample(), "Join(x.Name,b).Name", vars));
        }

        [Fact]
        public void GetValueConstructsANullIntermediateProperty()
        {
            var o = Sample();
            // Reading through a null property creates that property's object, so the read returns
            // the new Order's null Name and leaves Parent set.
            Assert.Null(Reflector.GetValue(o, "Parent.Name"));
            Assert.NotNull(o.Parent);
        }

        [Fact]
        public void UnknownMemberThrows()
        {
            // Both GetValue and SetValue throw for a member the type lacks, whereas Format turns
            // an unknown placeholder into empty text.
            Assert.Throws<ReflectorException>(() => Reflector.GetValue(Sample(), "Nope"));
            Assert.Throws<ReflectorException>(() => Reflector.SetValue(Sample(), "Nope", 1));
        }

        [Fact]
        public void SetValueConvertsTheValueAndCreatesIntermediates()
        {
            var o = Sample();
            // The string 42 is converted to int for Count, and the null Parent is created on the
            // way.
            Reflector.SetValue(o, "Parent.Count", "42");
            // A byte array assigned to a string property is decoded, giving bytes.
            Reflector.SetValue(o, "Name", Encoding.UTF8.GetBytes("bytes"));
            Assert.Equal(42, o.Parent.Count);
            Assert.Equal("bytes", o.Name);
        }

        [Fact]
        public void SetValueAddsOrReplacesDictionaryKeysAndListItems()
        {
            var o = Sample();
            // Key k is overwritten, key new is added, and list index 1 is replaced in place, here
            // by the root object itself.
            Reflector.SetValue(o, "Map[k]", "replaced");
            Reflector.SetValue(o, "Map[new]", "added");
            Reflector.SetValue(o, "Orders[1]", o);
            Assert.Equal("replaced", o.Map["k"]);
            Assert.Equal("added", o.Map["new"]);
            Assert.Same(o, o.Orders[1]);
        }

        [Fact]
        public void SetValueArrayPlusAppendsAndIndexPastEndGrows()
        {
            var o = Sample();
            // [+] appends a new Order to the one-item array and the rest of the path sets its
            // Name, so the array grows from 1 to 2 items.
            Reflector.SetValue(o, "Archive[+].Name", "appended");
            Assert.Equal(new[] { "old", "appended" }, new[] { o.Archive[0].Name, o.Archive[1].Name });
            // Writing index 3 into a 2-item array enlarges it to index plus one, length 4.
            Reflector.SetValue(o, "Archive[3]", null);
            Assert.Equal(4, o.Archive.Length);
        }

        [Fact]
        public void FormatReplacesPlaceholdersAndUnknownOnesBecomeEmpty() =>
            Assert.Equal("Order main has 7 [].", Reflector.Format("Order {Name} has {Count} [{Nope}].", Sample()));

        [Fact]
        public void FormatResolvesNestedPlaceholdersFirst()
        {
            var o = Sample();
            o.Name = "k";
            // The inner {Name} is substituted first, turning the path into Map[k].Name, which
            // reads mapped.
            Assert.Equal("is mapped", Reflector.Format("is {Map[{Name}].Name}", o));
        }

        [Fact]
        public void FormatJsonUsesAngleBracketsAndKeepsBraces() =>
            Assert.Equal("{\"n\":\"main\"}", Reflector.Format_Json("{\"n\":\"<Name>\"}", Sample()));
    }

    public class ReflectorTokenizerTests
    {
        [Fact]
        public void SafeSplitKeepsBracketedAndEscapedSeparators() =>
            Assert.Equal(new[] { "a", "f(b,c)", "x[1,2]", "d,e" }, "a,f(b,c),x[1,2],d\\,e".SafeSplit(",", '\\'));

        [Fact]
        public void PathPartsIgnoreDotsInsideBrackets()
        {
            const string path = "Map[a.b].Child.Name";
            // The dot inside [a.b] is not treated as a separator, so the base is Map[a.b] and the
            // child is everything after the next dot.
            Assert.Equal("Map[a.b]", ReflectorTokenizer.GetBaseMember(path));
            Assert.Equal("Child.Name", ReflectorTokenizer.GetChildMember(path));
            Assert.Equal("Map", ReflectorTokenizer.GetBaseMemberName(path));
            Assert.Equal("a.b", ReflectorTokenizer.GetBracketIndex("Map[a.b]"));
            // Only the outer parentheses are stripped; the nested call keeps its own.
            Assert.Equal("G(a),b", ReflectorTokenizer.GetFunctionParameters("F(G(a),b)"));
            // A single-part path has no child, so the result is null.
            Assert.Null(ReflectorTokenizer.GetChildMember("Name"));
        }
    }
}
