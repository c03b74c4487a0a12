// The rules, branches and error paths that the jobs rest on.
using System.Collections.Generic;
using Code.Game.Cleaning.Player;
using Code.Game.Gameplay.Player;
using Code.Game.Gameplay.Player.Factory;
using Code.Infrastructure.Configs;
using Code.Infrastructure.Generators;
using Code.Infrastructure.Input;
using Code.Infrastructure.Loadings;
using Code.Infrastructure.StateMachine;
using Code.Infrastructure.Utils;
using Code.Infrastructure.Volume;
using Cysharp.Threading.Tasks;
using Play;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace Tests
{
    public enum Phase { A, B }

    /// <summary>
    /// Both states share this context, and Calls records each enter and exit step in the order it
    /// runs, so the test can check the machine's sequencing.
    /// </summary>
    public class PhaseContext
    {
        public readonly List<string> Calls = new();
    }

    public class PhaseMachine : AbstractStateMachine<Phase, PhaseContext>
    {
        public PhaseMachine(PhaseContext context) : base(context) { }
    }

    /// <summary>
    /// The State attribute pairs this class with Phase and PhaseContext, and PhaseB carries the
    /// same marking.
    /// </summary>
    [State(typeof(Phase), typeof(PhaseContext))]
    public class PhaseA : BaseState<Phase, PhaseContext>
    {
        public PhaseA(PhaseContext context) : base(context) { }
        public override Phase MyState => Phase.A;

        /// <summary>
        /// EnterState yields a frame before it records anything, so entering A is still in progress
        /// when the second switch is requested. That is what makes the queueing test meaningful.
        /// </summary>
        public override async UniTask EnterState()
        {
            await UniTask.Yield();
            Context.Calls.Add("enter A");
        }

        /// <summary>
        /// Only PhaseA overrides ExitState; PhaseB does not.
        /// </summary>
        public override UniTask ExitState()
        {
            Context.Calls.Add("exit A");
            return UniTask.CompletedTask;
        }
    }

    [State(typeof(Phase), typeof(PhaseContext))]
    public class PhaseB : BaseState<Phase, PhaseContext>
    {
        public PhaseB(PhaseContext context) : base(context) { }
        public override Phase MyState => Phase.B;

        public override UniTask EnterState()
        {
            Context.Calls.Add("enter B");
            return UniTask.CompletedTask;
        }
    }

    public class RuleTests
    {
        /// <summary>
        /// A count of zero makes the first loading depend only on its attached processes. The
        /// callback stays unfired for two frames while one process is still pending, then fires
        /// exactly once after that process resolves.
        /// </summary>
        [Fact]
        public void LoadingEndsOnceWhenEveryAttachedProcessAndProgressIsDone()
        {
            Engine.Reset();
            var loaded = 0;
            var pending = new UniTaskCompletionSource();
            var essential = new Loading(0, () => loaded++);
            essential.AttachProcess(() => UniTask.CompletedTask).AttachProcess(() => pending.Task);
            Game.Frames(2);
            Assert.Equal(0, loaded);
            pending.TrySetResult();
            Game.Frames(2);
            Assert.Equal(1, loaded);

            // With a count of two, the second DoProgress call fires the callback and takes loaded
            // from 1 to 2. The third call leaves it at 2.
            var counted = new Loading(2, () => loaded++);
            counted.DoProgress();
            Assert.Equal(1, loaded);
            counted.DoProgress();
            counted.DoProgress();
            Assert.Equal(2, loaded);
        }

        [Fact]
        public void StateMachineExitsThenEntersAndQueuesSwitches()
        {
            Engine.Reset();
            var context = new PhaseContext();
            var machine = new PhaseMachine(context);
            // Both switches are requested without awaiting. Because A is still yielding inside
            // EnterState, B has to wait until A finishes entering, and A exits before B enters.
            var first = machine.SwitchState(Phase.A).AsTask();
            var second = machine.SwitchState(Phase.B).AsTask();
            // Awaiting only the second switch is enough, because the first must also have
            // completed by then.
            World.Await(second);
            Assert.True(first.IsCompleted);
            Assert.Equal(new[] { "enter A", "exit A", "enter B" }, context.Calls);
            Assert.Equal(Phase.B, machine.CurrentState);
        }

        [Fact]
        public void ConfigLocatorReadsSingleAndManyConfigs()
        {
            var locator = new ConfigLocator();
            // Each settings type resolves through one lookup only. PlayerFactorySettings resolves
            // as a single reference, VolumeSettings through the many-references lookup, and a type
            // with no registration gets null from both.
            Assert.Equal("Configs/Gameplay/PlayerFactory", locator.TryGetConfigAssetReference<PlayerFactorySettings>().RuntimeKey);
            Assert.Null(locator.TryGetManyConfigAssetReferences<PlayerFactorySettings>());
            Assert.Equal("Configs/PostProcessing/VolumeSetting", locator.TryGetManyConfigAssetReferences<VolumeSettings>());
            Assert.Null(locator.TryGetConfigAssetReference<VolumeSettings>());
            Assert.Null(locator.TryGetConfigAssetReference<ScriptableObject>());
            Assert.Null(locator.TryGetManyConfigAssetReferences<ScriptableObject>());
        }

        [Fact]
        public void CheckLabelExistsOnlyForALabelWithAssets()
        {
            Engine.Reset();
            // Registers one asset under "Label" in the catalog that was reset just above, so only
            // that label has assets.
            Addressables.AddToCatalog("Config", ScriptableObject.CreateInstance<ScriptableObject>(), "Label");
            // Pumps frames until the label check finishes, then returns its result.
            bool Exists(string label)
            {
                var task = AddressablesUtilities.CheckLabelExists(label).AsTask();
                World.Await(task);
                return task.Result;
            }
            Assert.True(Exists("Label"));
            Assert.False(Exists("Missing"));
            // A null label is answered with false rather than an error.
            Assert.False(Exists(null));
        }

        [Fact]
        public void InputServiceDeliversOnlyWhileTheMapIsEnabledAndBound()
        {
            using var world = new World();
            var input = World.Resolve<IInputService>();
            var interactions = 0;
            void Interact(UnityEngine.InputSystem.InputAction.CallbackContext context) => interactions++;
            // Interactions should count only the first Do. The second runs with the map disabled,
            // which logs the message checked below. The third runs after the callback is unbound,
            // even though the map is enabled again.
            input.BindActionPerformed((int)ActionMappings.OpenMovement, (int)OpenMovementActions.Interact, Interact);
            world.Do("OpenMovement/Interact");
            input.DisableMap(ActionMappings.OpenMovement);
            world.Do("OpenMovement/Interact");
            input.EnableMap(ActionMappings.OpenMovement);
            input.UnbindActionPerformed((int)ActionMappings.OpenMovement, (int)OpenMovementActions.Interact, Interact);
            world.Do("OpenMovement/Interact");
            Assert.Equal(1, interactions);
            Assert.Contains("OpenMovement/Interact does nothing now: its map is disabled", world.Log.ToString());
        }

        [Fact]
        public void AirMovementIsCappedAndFallsWithGravity()
        {
            using var world = new World();
            var movement = World.Player.GetComponent<MovementController>();
            // Disabling the controls provider leaves the AI inputs set below as the only source of
            // movement.
            World.Player.GetComponent<PlayerControlsProvider>().enabled = false;
            movement.MaxAirMoveSpeed = 1f;
            var inputs = new AICharacterInputs { MoveVector = new Vector3(0f, 0f, 1f), Look = Quaternion.identity };
            movement.SetInputs(ref inputs);
            // Starting 30 units up keeps the player airborne through the 20 frames, so the air
            // speed cap and gravity both apply.
            World.Player.SetPositionAndRotation(new Vector3(0f, 30f, 0f), Quaternion.identity);
            Game.Frames(20);
            Vector3 Planar() => Vector3.ProjectOnPlane(World.Player.Velocity, Vector3.up);
            // Horizontal speed settles at the MaxAirMoveSpeed of 1, while vertical speed has
            // dropped below -5.
            Assert.InRange(Planar().magnitude, 0.99f, 1.0001f);
            Assert.True(World.Player.Velocity.y < -5f);
            // An added velocity of 4 pushes planar speed past the cap, to between 4.5 and 5. The
            // following five frames may slow it but must not speed it up.
            movement.AddVelocity(new Vector3(0f, 0f, 4f));
            Game.Frames(2);
            var fast = Planar().magnitude;
            Assert.InRange(fast, 4.5f, 5.0001f);
            Game.Frames(5);
            Assert.True(Planar().magnitude <= fast);
        }
    }
}
