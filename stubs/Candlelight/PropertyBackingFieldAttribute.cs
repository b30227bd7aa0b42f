// Stand-in for Candlelight's PropertyBackingFieldAttribute (Candlelight "Property Backing Field" editor add-on): marks
// a serialized field as the backing field of the named property, so the editor sets it through that property. It has
// no effect at run time.
using System;

namespace Candlelight {
    [AttributeUsage(AttributeTargets.Field)]
    public class PropertyBackingFieldAttribute : Attribute {
        public PropertyBackingFieldAttribute(string propertyName) {
            PropertyName = propertyName;
        }

        public string PropertyName { get; private set; }
    }
}
