/*
 * Checks TypeInformation as it splits type names, raises change events, classifies types and maps
 * SQL type names to CLR types. Also checks the IsStatic and TypeEquals extensions and
 * ObjectCloner.DeepClone on a cyclic object graph.
 */
using System;
using System.Collections.Generic;
using Pelrovan.Common;
using Xunit;

namespace PelroVan.Common.Tests.Core
{
    public class TypeTests
    {
        public class Order { public class OrderLine { } }

        // A type described by its parts and its groups.
        [Fact]
        public void TypeIsDescribed()
        {
            // Nested class names keep the '+' separators and the namespace is held apart. Creating
            // from the assembly-qualified name or from the Type gives equal objects.
            var info = TypeInformation.Create(typeof(Order.OrderLine).AssemblyQualifiedName);
            Assert.Equal("PelroVan.Common.Tests.Core", info.Namespace);
            Assert.Equal("TypeTests+Order+OrderLine", info.Classname);
            Assert.Equal(TypeInformation.Create(typeof(Order.OrderLine)), info);

            var changed = new List<string>();
            // Setting the same value twice raises events only once, Classname then Fullname, since
            // the full name follows from namespace and class name. ToString gives that full name.
            info.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            info.Classname = "Other";
            info.Classname = "Other";
            Assert.Equal(new[] { "Classname", "Fullname" }, changed);
            Assert.Equal("PelroVan.Common.Tests.Core.Other", info.ToString());

            // For int? the namespace is System and Fullname equals the runtime's full generic
            // name.
            var nullable = TypeInformation.Create(typeof(int?));
            Assert.Equal("System", nullable.Namespace);
            Assert.Equal(typeof(int?).FullName, nullable.Fullname);
            Assert.Equal(nullable, TypeInformation.Create(typeof(int?).AssemblyQualifiedName));

            Assert.True(TypeInformation.IsNumericOrNullableNumeric(typeof(int?)));
            Assert.False(TypeInformation.IsNumericOrNullableNumeric(typeof(List<int>)));
            Assert.True(TypeInformation.IsSystemPrimitiveTypeOrNullable(typeof(decimal?)));
            Assert.True(TypeInformation.IsSystemPrimitiveTypeOrNullable("System.Guid"));
            Assert.False(TypeInformation.IsSystemPrimitiveType(typeof(byte[])));
            Assert.True(TypeInformation.IsDateTimeOrNullableDateType(typeof(DateTime?)));

            Assert.True(typeof(Safe).IsStatic());
            Assert.False(typeof(TypeInformation).IsStatic());
            Assert.True(new Order().TypeEquals(typeof(Order)));
            Assert.False(new Order().TypeEquals(typeof(object)));
        }

        /// <summary>
        /// Case and size suffixes are ignored. nchar(1) maps to char while CHAR(10) maps to string,
        /// and a blank name maps to string.
        /// </summary>
        [Theory]
        [InlineData("nchar(1)", typeof(char))]
        [InlineData("CHAR(10)", typeof(string))]
        [InlineData("DECIMAL(18,2)", typeof(decimal))]
        [InlineData("FLOAT(53)", typeof(double))]
        [InlineData("FLOAT", typeof(double))]
        [InlineData("MONEY", typeof(decimal))]
        [InlineData("SMALLMONEY", typeof(decimal))]
        [InlineData("TIME", typeof(TimeSpan))]
        [InlineData("VARBINARY(MAX)", typeof(byte[]))]
        [InlineData(" ", typeof(string))]
        public void SqlTypeMapsToClrType(string sqlType, Type expected)
        {
            Assert.Equal(expected, TypeInformation.FromSqlType(sqlType));
        }

        [Fact]
        public void UnknownSqlTypeThrows()
        {
            // An unknown name throws a plain Exception that quotes the name in upper case.
            Assert.Contains("'GEOGRAPHY'", Assert.Throws<Exception>(() => TypeInformation.FromSqlType("geography")).Message);
        }

        [Serializable]
        public class Node { public string Name; public Node Next; public List<int> Values = new List<int>(); }

        // A deep copy shares nothing with its source.
        [Fact]
        public void DeepCloneCopiesTheGraph()
        {
            // The graph loops from a to b and back to a. The copy keeps that loop but points it at
            // the copy, and its list is separate from the source's.
            var source = new Node { Name = "a", Next = new Node { Name = "b" } };
            source.Next.Next = source;
            source.Values.Add(1);

            var copy = ObjectCloner.DeepClone(source);

            Assert.NotSame(source, copy);
            Assert.NotSame(source.Next, copy.Next);
            Assert.Same(copy, copy.Next.Next);
            Assert.Equal("b", copy.Next.Name);
            copy.Values.Add(2);
            Assert.Single(source.Values);

            // A TypeInformation instance is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => ObjectCloner.DeepClone(new TypeInformation()));
        }
    }
}
