/*
 * Marks the enum of scene identifiers.
 */
using System;

namespace Code.Infrastructure.Generators
{
    [AttributeUsage(AttributeTargets.Enum)]
    public class SceneIdEnumAttribute : Attribute { }
}
