/*
 * Hints for the Unity editor's inspector on serialized fields; nothing reads them at run time.
 */
using System;

namespace TelneDor.Core
{
    [AttributeUsage(AttributeTargets.Field)]
    public class UniqueIdAttribute : Attribute
    {
        public enum Purity
        {
            Pure,
            Impure
        }

        public UniqueIdAttribute(Purity purity)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ObjectPickerAttribute : Attribute
    {
        public ObjectPickerAttribute(bool option = false)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TexturePickerAttribute : Attribute
    {
    }
}
