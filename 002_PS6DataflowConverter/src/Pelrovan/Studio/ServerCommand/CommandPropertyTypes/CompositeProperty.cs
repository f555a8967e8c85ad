using System.Collections.Generic;

namespace Pelrovan.Studio.ServerCommand.CommandPropertyTypes
{
    /// <summary>
    /// An object chosen in a command: its id, the name shown and extra data (e.g. the data source id of a table).
    /// </summary>
    public class CompositeProperty
    {
        public CompositeProperty()
        {
        }

        public CompositeProperty(string id, string displayValue, string tagData)
        {
            Id = id;
            DisplayValue = displayValue;
            TagData = tagData;
        }

        public string Id { get; set; }

        public string DisplayValue { get; set; }

        public string TagData { get; set; }
    }

    /// <summary>
    /// A pair of chosen objects, e.g. a module group and one of its cube trees.
    /// </summary>
    public class ExtendedCompositeProperty
    {
        public ExtendedCompositeProperty()
        {
        }

        public ExtendedCompositeProperty(CompositeProperty key, CompositeProperty value)
        {
            Key = key;
            Value = value;
        }

        public CompositeProperty Key { get; set; }

        public CompositeProperty Value { get; set; }
    }

    /// <summary>
    /// A chosen object with some of its children, e.g. a cube and the partitions to process.
    /// </summary>
    public class CompositeDescendantListProperty
    {
        public string ParentId { get; set; }

        public string ParentDisplayValue { get; set; }

        public List<CompositeProperty> Descendants { get; set; }
    }
}
