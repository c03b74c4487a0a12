/*
 * State machine over AppStates whose states all share the one AppStateMachineContext passed to the
 * base.
 */
using Code.Infrastructure.StateMachine;

namespace Code.Infrastructure.App
{
    public class AppStateMachine : AbstractStateMachine<AppStates, AppStateMachineContext>
    {
        public AppStateMachine(AppStateMachineContext context) : base(context) { }
    }
}
