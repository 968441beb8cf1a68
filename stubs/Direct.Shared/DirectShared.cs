// Stand-in for the workflow host's SDK (namespace Direct.Shared), which no registry serves:
// only the members that the component uses, doing the plainest work that lets it run.
using System;
using System.Collections.Generic;

namespace Direct.Shared
{
    /// <summary>
    /// The host's project that a component belongs to.
    /// </summary>
    public interface IProject
    {
    }

    /// <summary>
    /// A component that the host loads.
    /// </summary>
    public interface IDirectComponentBase
    {
    }

    /// <summary>
    /// Base class of the host's components.
    /// </summary>
    public class DirectComponentBase : IDirectComponentBase
    {
        public DirectComponentBase()
        {
        }

        public DirectComponentBase(IProject project)
        {
        }
    }

    /// <summary>
    /// Base class of the arguments of a component's events.
    /// </summary>
    public class DirectEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Backing store of a component property, named for the host's property system.
    /// </summary>
    public class PropertyHolder<T>
    {
        public PropertyHolder(string name)
        {
        }

        public T TypedValue { get; set; }
    }

    /// <summary>
    /// A list that the host shows and passes between components.
    /// </summary>
    public class DirectCollection<T> : List<T>
    {
    }

    /// <summary>
    /// One row of cells.
    /// </summary>
    public class DirectRow
    {
        public DirectCollection<string> Cells { get; } = new DirectCollection<string>();
    }

    /// <summary>
    /// Keeps the text of the last exception for the host.
    /// </summary>
    public static class ExceptionParams
    {
        private static string text;

        public static void Set(string message)
        {
            text = message;
        }
    }

    public class DirectDomAttribute : Attribute
    {
        public DirectDomAttribute()
        {
        }

        public DirectDomAttribute(string name)
        {
        }

        public DirectDomAttribute(string name, string group, bool visible)
        {
        }
    }

    public class DirectSealedAttribute : Attribute
    {
    }

    public class DirectDomMethodAttribute : Attribute
    {
        public DirectDomMethodAttribute(string text)
        {
        }
    }

    public class MethodDescriptionAttribute : Attribute
    {
        public MethodDescriptionAttribute(string description)
        {
        }
    }

    public class DesignTimeInfoAttribute : Attribute
    {
        public DesignTimeInfoAttribute(string name)
        {
        }
    }
}
