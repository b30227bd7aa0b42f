// Stand-in for UnityEngine.Serialization.FormerlySerializedAsAttribute (Unity engine): the field's old name; the
// asset reader and JsonUtility accept it as a key too.
using System;

namespace UnityEngine.Serialization {
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute {
        public string oldName { get; }
        public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
    }
}
