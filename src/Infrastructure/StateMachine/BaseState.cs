/*
 * Base for machine states: it stores the context handed in at construction and provides hooks for
 * entering and exiting that do nothing unless overridden.
 */
using Cysharp.Threading.Tasks;

namespace Code.Infrastructure.StateMachine
{
    public abstract class BaseState<TEnum, TStateMachineContext>
    {
        protected TStateMachineContext Context { get; }

        protected BaseState(TStateMachineContext context)
        {
            Context = context;
        }

        /// <summary>
        /// Key under which the machine registers and looks up this state.
        /// </summary>
        public abstract TEnum MyState { get; }
        
        public virtual UniTask EnterState()
        {
            return UniTask.CompletedTask;
        }

        public virtual UniTask ExitState()
        {
            return UniTask.CompletedTask;
        }
    }
}
