/*
 * Marks the enum of audio mixer groups.
 */
using System;

namespace Code.Infrastructure.Generators
{
    [AttributeUsage(AttributeTargets.Enum)]
    public class AudioMixerEnumAttribute : Attribute { }
}
