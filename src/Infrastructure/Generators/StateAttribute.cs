/*
 * Marks a state class with its state enum and machine context; the state machine creates it from this.
 */
using System;

namespace Code.Infrastructure.Generators
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StateAttribute : Attribute
    {
        public Type StateEnum { get; }
        public Type Context { get; }
        public bool GenerateConstructor { get; }
        public bool ManualInherit { get; set; }

        public StateAttribute(Type stateEnum, Type context, bool generateConstructor = true)
        {
            StateEnum = stateEnum;
            Context = context;
            GenerateConstructor = generateConstructor;
        }
    }
}
