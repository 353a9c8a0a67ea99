// Stand-in for Unity's Visual Scripting package: the DoNotSerialize attribute.
using System;

namespace Unity.VisualScripting
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class DoNotSerializeAttribute : Attribute { }
}
