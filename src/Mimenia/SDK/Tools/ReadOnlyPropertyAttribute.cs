/*
 * Attribute types that mark a serialized field as read-only under a display name. The abstract
 * base holds the name, which can be set only through its constructor. The three subclasses differ
 * only in their type, so each can be recognised separately.
 */
using UnityEngine;

namespace Mimenia.SDK.Tools
{
    public abstract class ReadOnlyPropertyAttribute : PropertyAttribute
    {
        public ReadOnlyPropertyAttribute(string displayName)
        {
            this.Displayname = displayName;
        }

        public string Displayname { get; private set; }
    }

    public class ReadOnlyObjectAttribute : ReadOnlyPropertyAttribute
    {
        public ReadOnlyObjectAttribute(string displayName) : base(displayName)
        {
        }
    }


    public class ReadOnlyInt32Attribute : ReadOnlyPropertyAttribute
    {
        public ReadOnlyInt32Attribute(string displayName) : base(displayName)
        {
        }
    }


    public class ReadOnlyVector3Attribute : ReadOnlyPropertyAttribute
    {
        public ReadOnlyVector3Attribute(string displayName) : base(displayName)
        {
        }
    }
}
