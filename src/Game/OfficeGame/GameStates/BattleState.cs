/*
 * App state for battles in the testing level. On entry it binds the debug toggle, enables the
 * battle input map and starts BattleTimeline's loop over every EntityTimelineActor found,
 * cancelled through _battleTokenSource. When arriving from Testing it also hands physics and
 * kinematic character stepping to script, disables the player's animator and controls plus the
 * actors' animators, and switches the camera to BattleMode; ExitState undoes this only when the
 * next state is Testing. Player components come from the container registered under
 * SceneId.Testing.
 */
using System.Linq;
using System.Threading;
using Code.Game.Cleaning.Player;
using Code.Infrastructure.App;
using Code.Infrastructure.Generators;
using Code.Infrastructure.Input;
using Code.Infrastructure.SceneLoader;
using Code.Infrastructure.StateMachine;
using Code.OfficeGame.BattleMode.Actions;
using Code.OfficeGame.BattleMode.Timeline;
using Cysharp.Threading.Tasks;
using KinematicCharacterController;
using Reflex.Core;
using UnityEngine;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;

namespace Code.Game.OfficeGame.GameStates
{
    [State(typeof(AppStates), typeof(AppStateMachineContext))]
    public partial class BattleState : BaseState<AppStates, AppStateMachineContext>
    {
        private BattleTimeline _battleTimeline = new BattleTimeline();
        /// <summary>
        /// Replaced on each entry from Testing, because an exit toward Testing cancels and disposes
        /// it.
        /// </summary>
        private CancellationTokenSource _battleTokenSource = new CancellationTokenSource();
        
        public BattleState(AppStateMachineContext context) : base(context) { }

        public override AppStates MyState => AppStates.BattleState;

        public override async UniTask EnterState()
        {
            Context.InputService.EnableMap(ActionMappings.Debug);
            Context.InputService.BindActionPerformed((int)ActionMappings.Debug, (int)DebugActions.ToggleBattleMode, ToggleBattleMode);
            
            Context.InputService.EnableMap(ActionMappings.BattleMode);

            // Holds the player components TestingState registered; it must already be in
            // ScenesContainers, or the indexer finds no entry.
            var container = Context.SceneContainerManager.ScenesContainers[SceneId.Testing];
            var entities = Object.FindObjectsByType<EntityTimelineActor>().ToList();
            
            if (Context.StateMachine.CurrentState == AppStates.Testing) //case where we need to switch state to battle mode
            {
                _battleTokenSource = new CancellationTokenSource();
                
                // Physics stops stepping on its own in FixedUpdate, and with AutoSimulation off
                // the kinematic characters are not moved automatically either.
                Physics.simulationMode = SimulationMode.Script;
                KinematicCharacterSystem.EnsureCreation();
                KinematicCharacterSystem.Settings.AutoSimulation = false;
                KinematicCharacterSystem.Settings.Interpolate = false;
                
                TogglePlayerBattleMode(container, false);
                
                await Context.Camera.SwitchState(Code.Infrastructure.Camera.CameraMode.BattleMode);
                foreach (var actor in entities)
                    actor.animator.enabled = false;
                
            }
            
            // The loop is not awaited, so EnterState returns while it runs; cancelling
            // _battleTokenSource is how ExitState ends it.
            _battleTimeline.RunBattleLoopAsync(entities, _battleTokenSource.Token).Forget();
        }

        /// <summary>
        /// Turns the player's animator and control provider on or off together, both resolved from
        /// the scene container.
        /// </summary>
        private void TogglePlayerBattleMode(Container container, bool enabled)
        {
            var playerAnimator = container.Resolve<Code.OfficeGame.Player.PlayerAnimator>().Animator;
            playerAnimator.enabled = enabled;

            var controlsProvider = container.Resolve<PlayerControlsProvider>();
            controlsProvider.enabled = enabled;
        }

        /// <summary>
        /// Debug shortcut back to the testing state, fired and forgotten from the input callback.
        /// </summary>
        private void ToggleBattleMode(InputAction.CallbackContext obj) => 
            Context.StateMachine.SwitchState(AppStates.Testing).Forget();

        public override async UniTask ExitState()
        {
            if (Context.StateMachine.NextState == AppStates.Testing)
            {
                _battleTokenSource.Cancel();
                _battleTokenSource.Dispose();
                
                // Restores FixedUpdate physics and automatic, interpolated character simulation,
                // matching what entry turned off.
                Physics.simulationMode = SimulationMode.FixedUpdate;
                KinematicCharacterSystem.Settings.AutoSimulation = true;
                KinematicCharacterSystem.Settings.Interpolate = true;
                
                var container = Context.SceneContainerManager.ScenesContainers[SceneId.Testing];
               
                // cleanup
                TogglePlayerBattleMode(container, true);

                var entities = Object.FindObjectsByType<EntityTimelineActor>().ToList();
                foreach (var actor in entities)
                    actor.animator.enabled = true;
            }
            
            // Input teardown runs on every exit, whatever the next state is.
            Context.InputService.DisableMap(ActionMappings.Debug);
            Context.InputService.UnbindActionPerformed((int)ActionMappings.Debug, (int)DebugActions.ToggleBattleMode, ToggleBattleMode);
            Context.InputService.DisableMap(ActionMappings.BattleMode);
        }
    }
}
