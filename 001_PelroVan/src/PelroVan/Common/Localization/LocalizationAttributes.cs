/*
 * Attributes that attach a category, description or display name to a member, each taking a
 * default text plus a resource key and resource file. Each one passes the default text to its
 * System.ComponentModel base class and returns the base class's result from its override. The text
 * readers see therefore follows the base class's rules. The key and file are kept only as
 * read-only properties where the class declares them.
 */
using System;
using System.ComponentModel;
using System.Resources;
using Pelrovan.Common;

namespace Pelrovan.Common.Localization
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class LocalizableCategoryAttribute : CategoryAttribute
    {
        /// <summary>
        /// Set once by the constructor; the private setter keeps them fixed after that.
        /// </summary>
        public string ResourceFile { get; private set; }
        public string ResourceKey { get; private set; }

        /// <summary>
        /// The resource key comes before the resource file here, in the opposite order from the
        /// properties above.
        /// </summary>
        public LocalizableCategoryAttribute(string category, string resourceKey, string resourceFile)
            : base(category)
        {
        	ResourceFile = resourceFile;
            ResourceKey = resourceKey;
        }

        /// <summary>
        /// Returns whatever the base lookup gives. CategoryAttribute shows the category passed to
        /// the constructor when this returns null.
        /// </summary>
        protected override string GetLocalizedString(string value)
        {
            return base.GetLocalizedString(value);
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class LocalizableDescriptionAttribute : DescriptionAttribute
    {
        /// <summary>
        /// Recorded for code that reads the attribute; the Description getter below does not
        /// consult it.
        /// </summary>
        public string LocalizationKey { get; private set; }

        public string LocalizationResource { get; private set; }

        public LocalizableDescriptionAttribute(string defaultDescription, string localizationKey, string localizationResource)
            : base(defaultDescription)
        {
            LocalizationKey = localizationKey;
            LocalizationResource = localizationResource;
        }

        /// <summary>
        /// Returns the default description given to the constructor, through the base property.
        /// </summary>
        public override string Description
        {
            get 
            {
                return base.Description;
            }
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class LocalizableDisplayNameAttribute : DisplayNameAttribute
    {
        public LocalizableDisplayNameAttribute(string displayName, string resourceKey, string resourceFile)
            : base(displayName)
        {
        }

        /// <summary>
        /// Returns the display name passed to the constructor, through the base property.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return base.DisplayName;
            }
        }
    }
}
