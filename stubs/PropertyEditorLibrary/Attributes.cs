// Stand-in for the property editor library's attributes (no registry here serves it).
// Only the attributes the project uses, each keeping its values for an editor to read.
using System;

namespace PropertyEditorLibrary
{
    /// <summary>Position of the property in the editor.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SortOrderAttribute : Attribute
    {
        public SortOrderAttribute(int order)
        {
            Order = order;
        }

        public int Order { get; private set; }
    }

    /// <summary>The property takes the editor's whole width.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class WidePropertyAttribute : Attribute
    {
    }

    /// <summary>Height of the property's editor.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class HeightAttribute : Attribute
    {
        public HeightAttribute(int height)
        {
            Height = height;
        }

        public int Height { get; private set; }
    }

    /// <summary>The property is a file path chosen with this filter and default extension.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class FilePathAttribute : Attribute
    {
        public FilePathAttribute(string filter, string defaultExt)
        {
            Filter = filter;
            DefaultExt = defaultExt;
        }

        public string Filter { get; private set; }

        public string DefaultExt { get; private set; }
    }
}
