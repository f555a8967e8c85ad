/*
 * Tests the sequence extensions and collection types in Pelrovan.Common. Covered are natural-order
 * sorting, duplicate, distinct and set helpers driven by keys or predicates, an element-by-element
 * sequence comparer, add-if helpers for lists and dictionaries, observable collection helpers, and
 * a collection indexed by Guid. Each test chains calls as a caller would and asserts exact results
 * and orders.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Pelrovan.Common;
using Pelrovan.Common.Collections;
using Xunit;

namespace PelroVan.Common.Tests.Core
{
    public class CollectionTests
    {
        // Sequence helpers as a caller chains them.
        [Fact]
        public void SequenceHelpers()
        {
            var files = new[] { "file10", "file 2", "file1b", "file1a" };
            // Digit runs compare as numbers, so file10 comes after file 2, and the expected order
            // puts "file 2" after file1a and file1b.
            Assert.Equal(new[] { "file1a", "file1b", "file 2", "file10" }, files.NaturalOrderBy(f => f).ToArray());
            var serials = new[] { "v20000000000000000000", "v9", "v10000000000000000000" };
            // These numbers are larger than long.MaxValue, yet the expected order is still
            // numeric: 9, then 1 followed by 19 zeros, then 2 followed by 19 zeros.
            Assert.Equal(new[] { "v9", "v10000000000000000000", "v20000000000000000000" }, serials.NaturalOrderBy(f => f).ToArray());

            // "a" occurs three times but is reported once.
            Assert.Equal(new[] { "a" }, new[] { "a", "b", "a", "a" }.Duplicates(s => s).ToArray());
            // The first item for each key is kept, so "az" is dropped because its key matches that
            // of "ax".
            Assert.Equal(new[] { "ax", "by" }, new[] { "ax", "by", "az" }.DistinctBy(s => s[0]).ToArray());
            // The predicate compares items of different types: 1 matches "1" and is removed.
            Assert.Equal(new[] { 2, 3 }, new[] { 1, 2, 3 }.Except(new[] { "1" }, (i, s) => i.ToString() == s).ToArray());
            // Duplicates are kept: 1 appears twice, as it does twice on the right.
            Assert.Equal(new[] { 1, 1 }, new[] { 1, 2 }.Intersect<int>(new[] { 1, 1 }, (a, b) => a == b).ToArray());
            Assert.Equal(new[] { "1", "2" }, new[] { 1, 2 }.ConvertTo(i => i.ToString()).ToArray());
            int sum = 0;
            new[] { 1, 2, 3 }.ForAll(i => sum += i);
            Assert.Equal(6, sum);

            var cmp = new EnumerableComparer<int>();
            // When one sequence is a prefix of the other, the shorter one sorts first.
            Assert.True(cmp.Compare(new[] { 1, 2 }, new[] { 1, 2, 3 }) < 0);
            // The first element that differs decides, whatever the lengths: 3 is greater than 2.
            Assert.True(cmp.Compare(new[] { 1, 3 }, new[] { 1, 2, 9 }) > 0);
            Assert.Equal(0, cmp.Compare(new int[0], new int[0]));
        }

        [Fact]
        public void ListDictionaryAndObservableHelpers()
        {
            var list = new List<string>();
            // A null item is skipped, and the second "a" is not added again.
            list.AddIfNotNull(null);
            list.AddIfNotExist("a");
            list.AddIfNotExist("a");
            Assert.Equal(new[] { "a" }, list);

            var dict = new Dictionary<string, int> { { "k", 1 } };
            // An existing key returns false and keeps its old value of 1.
            Assert.False(dict.AddIfNotExist("k", 2));
            Assert.True(dict.AddIfNotExist("j", 3));
            Assert.Equal(1, dict["k"]);

            var items = new[] { 5, 8, 8 }.ToObservableCollection();
            items.AddRange(new[] { 9 });
            // Returns the index of the first match, 1 for the first 8, or -1 when nothing matches.
            Assert.Equal(1, items.FindIndex(x => x == 8));
            Assert.Equal(-1, items.FindIndex(x => x == 7));
            var removed = new List<int>();
            items.CollectionChanged += (s, e) => { Assert.Equal(NotifyCollectionChangedAction.Remove, e.Action); removed.Add(e.OldStartingIndex); };
            items.ClearAndRaiseCollectionChangedEvents();
            Assert.Empty(items);
            // Items are removed from the end, with one Remove event per item carrying its index:
            // 3, 2, 1, 0 for the four items.
            Assert.Equal(new[] { 3, 2, 1, 0 }, removed);
        }

        class Item : IGuidIdentifiable
        {
            public Item(string name) { Guid = Guid.NewGuid(); Name = name; }
            public Guid Guid { get; set; }
            public string Name { get; set; }
        }

        // Items found, replaced and removed by their Guid.
        [Fact]
        public void GuidKeyedCollection()
        {
            var a = new Item("a");
            var b = new Item("b");
            var coll = new GuidIdentifiableCollection<Item> { a, b };

            Assert.Same(b, coll[b.Guid]);
            Assert.True(coll.Contains(a.Guid));
            // An unknown Guid reads as null rather than throwing.
            Assert.Null(coll[Guid.NewGuid()]);

            var b2 = new Item("b2");
            coll[b.Guid] = b2;
            // The int indexer is positional: b2 took b's place at index 1.
            Assert.Same(b2, coll[1]);
            // Assigning to an unknown Guid does nothing, so the count stays at 2.
            coll[Guid.NewGuid()] = new Item("ignored");
            Assert.Equal(2, coll.Count);

            Assert.Same(a, coll.Select("Name", "a").Single());
            // A property name that Item lacks throws ArgumentException.
            Assert.Throws<ArgumentException>(() => coll.Select("Missing", "a"));
            Assert.Equal(1, coll.FindAll(i => i.Name.StartsWith("b")).Count);

            Assert.True(coll.Remove(a.Guid));
            Assert.False(coll.Remove(a.Guid));
            Assert.Equal(new[] { b2 }, coll.ToArray());

            coll.Add(new Item(null));
            // An item with a null Name does not break Select, which still finds b2.
            Assert.Same(b2, coll.Select("Name", "b2").Single());
        }
    }
}
