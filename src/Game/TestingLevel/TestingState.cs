/*
 * App state for free movement in the testing level. A first entry creates the player from a loaded
 * PlayerFactorySettings config, loads the testing scene with the player's components registered in
 * its container plus two additive segment scenes, waits until the installer publishes that
 * container, then moves the player to the spawn point and injects every EntityTimelineActor.
 * Re-entry from BattleState only restores input and the OpenMovement camera, because ExitState
 * keeps the scenes loaded when heading into battle; any other exit unloads all three scenes.
 */
using System.Linq;
using Code.Game.Cleaning.Player;
using Code.Game.Gameplay.Player;
using Code.Game.Gameplay.Player.Factory;
using Code.Infrastructure.App;
using Code.Infrastructure.Audio;
using Code.Infrastructure.Camera;
using Code.Infrastructure.Generators;
using Code.Infrastructure.Input;
using Code.Infrastructure.SceneLoader;
using Code.Infrastructure.StateMachine;
using Code.Infrastructure.UI;
using Code.Infrastructure.Utils;
using Code.OfficeGame.BattleMode.Actions;
using Code.OfficeGame.BattleMode.Actions.Player;
using Code.OfficeGame.BattleMode.UI;
using Cysharp.Threading.Tasks;
using KinematicCharacterController;
using ObservableCollections;
using Reflex.Core;
using Reflex.Injectors;
using R3;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace Code.Game.TestingLevel
{
    [State(typeof(AppStates), typeof(AppStateMachineContext))]
    public partial class TestingState : BaseState<AppStates, AppStateMachineContext>
    {
        public TestingState(AppStateMachineContext context) : base(context) { }

        public override AppStates MyState => AppStates.Testing;

        public override async UniTask EnterState()
        {
            // Locks the cursor on every entry, returns from battle included.
            Cursor.lockState = CursorLockMode.Locked;

            Context.InputService.EnableMap(ActionMappings.Debug);
            Context.InputService.BindActionPerformed((int)ActionMappings.Debug, (int)DebugActions.ToggleBattleMode, ToggleBattleMode);
            
            Context.InputService.EnableMap(ActionMappings.OpenMovement);
            Context.InputService.EnableMap(ActionMappings.UI);
            
            await Context.Camera.SwitchState(Code.Infrastructure.Camera.CameraMode.OpenMovement);
            
            // Coming back from battle, the scenes, player and container still exist, so setup
            // stops here.
            if (Context.StateMachine.CurrentState == AppStates.BattleState)
                return;
            
            Context.AudioService.SetAudioListener(Context.Camera.Camera.GetComponent<AudioListener>());
            
            // Subscribed before any scene loads so the installer's add cannot be missed; it
            // completes on the first add keyed SceneId.Testing.
            var waitForContainer = Context.SceneContainerManager.ScenesContainers
                .ObserveDictionaryAdd()
                .Where(x => x.Key == SceneId.Testing)
                .Take(1)
                .WaitAsync()
                .AsUniTask();
            
            var factoryConfig = new SingleConfig<PlayerFactorySettings>();
            await factoryConfig.LoadConfig();
            
            var factory = new PlayerFactory(factoryConfig);
            var player = await factory.CreatePlayer();
            
            var playerKinematicCharacterMotor = player.GetComponent<KinematicCharacterMotor>();
            var playerMovementController = player.GetComponent<MovementController>();
            var playerControlsProvider = player.GetComponent<PlayerControlsProvider>();
            var playerAnimatorProvider = player.GetComponent<Code.OfficeGame.Player.PlayerAnimator>();
            var playerTimelineActor = player.GetComponent<PlayerControlledTimelineActor>();
            
            // Movement stays frozen until the player is placed at the spawn point below.
            playerMovementController.Freeze = true;
            
            var battlePanelComponent = (BattleActionDecisionPanel)await Context.UIFactory.LoadPanel(UIPanelType.BattleActionDecision, false);
            
            // The three loads and the container wait run concurrently, and the method continues
            // once all have finished.
            await UniTask.WhenAll(
                Context.SceneLoader.LoadSceneAsync(SceneId.Testing, LoadSceneMode.Single, true,
                    (_, builder) =>
                    {
                        // These values are what the installer's InjectPlayer and BattleState later
                        // resolve; the factory is exposed only as IPlayerFactory.
                        builder.RegisterValue(factoryConfig);
                        builder.RegisterValue(factory, new[] { typeof(IPlayerFactory) });
                        builder.RegisterValue(playerKinematicCharacterMotor);
                        builder.RegisterValue(playerMovementController);
                        builder.RegisterValue(playerControlsProvider);
                        builder.RegisterValue(playerAnimatorProvider);
                        builder.RegisterValue(playerTimelineActor);
                        builder.RegisterValue(battlePanelComponent);
                    }),
                
                Context.SceneLoader.LoadSceneAsync(SceneId.FirstTestingSegment, LoadSceneMode.Additive),
                Context.SceneLoader.LoadSceneAsync(SceneId.SecondTestingSegment, LoadSceneMode.Additive),
                
                
                waitForContainer
            );
            
            // Present now, since waitForContainer completed on this key.
            var container = Context.SceneContainerManager.ScenesContainers[SceneId.Testing];

            var data = container.Resolve<TestingLevelData>();
            
            // Moves the player through the motor, using the spawn point from the TestingLevelData
            // the installer registered.
            container.Resolve<KinematicCharacterMotor>().SetPositionAndRotation(data.playerSpawnPoint.position, data.playerSpawnPoint.rotation);
            
            var entities = Object.FindObjectsByType<EntityTimelineActor>();
            var entitiesGOs = entities.Select(x => x.gameObject).ToList();
            // Injects the scene container into every found EntityTimelineActor object and its
            // children.
            GameObjectInjector.InjectRecursiveMany(entitiesGOs, container);
            
            playerMovementController.Freeze = false;
        }

        private void ToggleBattleMode(InputAction.CallbackContext obj) => 
            Context.StateMachine.SwitchState(AppStates.BattleState).Forget();

        public override async UniTask ExitState()
        {
            Context.InputService.DisableMap(ActionMappings.Debug);
            Context.InputService.UnbindActionPerformed((int)ActionMappings.Debug, (int)DebugActions.ToggleBattleMode, ToggleBattleMode);
            
            Context.InputService.DisableMap(ActionMappings.OpenMovement);
            
            
            // Going into battle keeps the testing scenes and container alive for BattleState.
            if (Context.StateMachine.NextState == AppStates.BattleState)
                return;
            
            // The three scenes are unloaded one after another.
            await Context.SceneLoader.UnloadSceneAsync(SceneId.Testing);
            
            await Context.SceneLoader.UnloadSceneAsync(SceneId.FirstTestingSegment);
            await Context.SceneLoader.UnloadSceneAsync(SceneId.SecondTestingSegment);
        }
    }
}
