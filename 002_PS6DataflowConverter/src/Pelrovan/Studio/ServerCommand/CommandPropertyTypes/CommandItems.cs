namespace Pelrovan.Studio.ServerCommand.CommandPropertyTypes
{
    public enum OLAPCommandType
    {
        OlapDatabase,
        Dimension,
        MeasureGroup
    }

    public enum ModuleCommandType
    {
        ModuleGroup,
        ModuleDefinition,
        FactTable
    }

    /// <summary>
    /// One action of a command on an object of a module group; TType tells which kind of object.
    /// </summary>
    public abstract class CommandItem<TType>
    {
        protected CommandItem()
        {
        }

        protected CommandItem(int index, string description, string moduleGroupId, TType type, string action, string objectId, string objectName)
        {
            Index = index;
            Description = description;
            ModuleGroupId = moduleGroupId;
            Type = type;
            Action = action;
            ObjectId = objectId;
            ObjectName = objectName;
        }

        public int Index { get; set; }

        public string Description { get; set; }

        public string ModuleGroupId { get; set; }

        public TType Type { get; set; }

        public string Action { get; set; }

        public string ObjectId { get; set; }

        public string ObjectName { get; set; }
    }

    /// <summary>
    /// One action of an OlapCommand on an object of a module group's SSAS database.
    /// </summary>
    public class OlapCommandItem : CommandItem<OLAPCommandType>
    {
        public OlapCommandItem()
        {
        }

        public OlapCommandItem(int index, string description, string moduleGroupId, OLAPCommandType type, string action, string objectId, string objectName)
            : base(index, description, moduleGroupId, type, action, objectId, objectName)
        {
        }

        public string OptionalParameter { get; set; }
    }

    /// <summary>
    /// One action of a ModuleCommand on a module group, module definition or fact table.
    /// </summary>
    public class ModuleCommandItem : CommandItem<ModuleCommandType>
    {
        public ModuleCommandItem()
        {
        }

        public ModuleCommandItem(int index, string description, string moduleGroupId, ModuleCommandType type, string action, string objectId, string objectName)
            : base(index, description, moduleGroupId, type, action, objectId, objectName)
        {
        }
    }
}
