/*
 * Builds a generic, async state machine whose states are found by reflection. The constructor
 * scans the machine's own assembly and the context type's assembly, once each. It builds every
 * concrete type whose StateAttribute names both the enum type and the context type, passing in the
 * shared context. Each state is indexed by its MyState value. SwitchState runs transitions one at
 * a time: it exits the current state, enters the target, then records the target as current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Code.Infrastructure.Generators;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Code.Infrastructure.StateMachine
{
    public class AbstractStateMachine<TStateEnum, TStateMachineContext> where TStateMachineContext: new()
    {
        protected Dictionary<TStateEnum, BaseState<TStateEnum, TStateMachineContext>> States = new();
        protected Dictionary<TStateEnum, Type> StatesTypes = new();
        private BaseState<TStateEnum, TStateMachineContext> _previousBaseState;
        
        /// <summary>
        /// One slot, so a SwitchState call made while another is running waits until the earlier
        /// transition releases it.
        /// </summary>
        private readonly SemaphoreSlim _stateLock = new SemaphoreSlim(1, 1);
        
        public TStateEnum CurrentState { get; protected set; }
        /// <summary>
        /// Holds the target only while a switch is in progress; it is reset to default once the
        /// switch completes.
        /// </summary>
        public TStateEnum NextState { get; protected set; }
        public BaseState<TStateEnum, TStateMachineContext> CurrentBaseState { get; private set; }
        protected TStateMachineContext StateMachineContext { get; }

        protected AbstractStateMachine(TStateMachineContext stateMachineContext)
        {
            StateMachineContext = stateMachineContext;
            // Distinct keeps a shared assembly from being scanned twice when the machine and the
            // context live in the same assembly.
            foreach (var type in new[] { GetType().Assembly, typeof(TStateMachineContext).Assembly }.Distinct().SelectMany(a => a.GetTypes()))
            {
                var attribute = type.GetCustomAttribute<StateAttribute>();
                if (type.IsAbstract || attribute == null || attribute.StateEnum != typeof(TStateEnum) || attribute.Context != typeof(TStateMachineContext)) continue;
                // The state type needs a constructor taking the context, otherwise CreateInstance
                // throws. Two types with the same MyState leave only the last one found
                // registered.
                var state = (BaseState<TStateEnum, TStateMachineContext>)Activator.CreateInstance(type, stateMachineContext);
                States[state.MyState] = state;
                StatesTypes[state.MyState] = type;
            }
        }

        public virtual async UniTask SwitchState(TStateEnum nextState)
        {
            await _stateLock.WaitAsync();
            try
            {
                NextState = nextState;
                // On the very first switch there is no current state, so only EnterState runs.
                if (CurrentBaseState != null)
                {
                    await CurrentBaseState.ExitState();
                }
                // Throws KeyNotFoundException when no state type was registered for this enum
                // value.
                var newState = States[nextState];
                await newState.EnterState();
                Debug.Log($"Switched from {CurrentState} to {nextState}");
                // CurrentState changes only after EnterState completes, so during entry
                // CurrentState still reports the old state and NextState the target.
                CurrentBaseState = newState;
                CurrentState = nextState;
                NextState = default;
            }
            finally
            {
                // Released in finally so that an exception from ExitState or EnterState does not
                // block every later switch.
                _stateLock.Release();
            }
        }
    }
}
