// One test a job of the game, through the world that play/ builds and its input lines.
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Code.Game.Cleaning.Player;
using Code.Game.Gameplay.Player;
using Code.Game.Gameplay.Player.Factory;
using Code.Game.OfficeGame.Entities;
using Code.Game.OfficeGame.Location;
using Code.Infrastructure.App;
using Code.Infrastructure.Audio;
using Code.Infrastructure.Camera;
using Code.Infrastructure.Particles;
using Code.Infrastructure.SceneLoader;
using Code.Infrastructure.UI;
using Code.Infrastructure.Utils;
using Code.Infrastructure.Volume;
using Code.OfficeGame.BattleMode.Actions;
using Code.OfficeGame.BattleMode.Actions.Player;
using Code.OfficeGame.BattleMode.UI;
using Code.OfficeGame.Player;
using KinematicCharacterController;
using Play;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class JobTests
    {
        /// <summary>
        /// The property resolves the panel from the Testing scene's container on every read, so the
        /// tests see whatever that container holds at the moment of the assertion.
        /// </summary>
        private static BattleActionDecisionPanel Panel =>
            World.Resolve<ISceneContainerManager>().ScenesContainers[SceneId.Testing].Resolve<BattleActionDecisionPanel>();

        /// <summary>
        /// Booting the world must end in the Testing app state, with both UI canvases drawn by the
        /// one camera that the camera state machine owns.
        /// </summary>
        [Fact]
        public void BootLoadsTheServicesAndEntersTesting()
        {
            using var world = new World();
            var switches = world.Log.ToString().Split('\n').Where(l => l.StartsWith("Switched from")).ToList();
            // Among the log lines starting with "Switched from", the first one that names neither
            // None nor Movement must be the Testing-to-Testing switch. Earlier matching lines may
            // only be switches that involve None or Movement.
            Assert.Equal("Switched from Testing to Testing", switches.First(l => !l.Contains("None") && !l.Contains("Movement")));
            Assert.Equal(AppStates.Testing, World.Resolve<AppStateMachine>().CurrentState);
            var camera = World.Resolve<CameraStateMachine>().Camera;
            Assert.Same(camera, World.Resolve<IUIFactory>().Canvas.worldCamera);
            Assert.Same(camera, World.Resolve<IUIFactory>().GameplayCanvas.worldCamera);
        }

        /// <summary>
        /// Once the world is built, the three testing scenes must be loaded, the player must be
        /// registered in the Testing container at the origin and not frozen, and the config loader
        /// must share one load.
        /// </summary>
        [Fact]
        public void TestingLevelLoadsWithThePlayerAtTheSpawnPoint()
        {
            using var world = new World();
            var loader = World.Resolve<ISceneLoader>();
            Assert.All(new[] { SceneId.Testing, SceneId.FirstTestingSegment, SceneId.SecondTestingSegment },
                id => Assert.True(loader.GetScene(id).isLoaded));
            var container = World.Resolve<ISceneContainerManager>().ScenesContainers[SceneId.Testing];
            // The motor that the Testing scene's container gives out must be the same object as
            // World.Player, not a copy.
            Assert.Same(World.Player, container.Resolve<KinematicCharacterMotor>());
            Assert.Same(World.Resolve<IUIFactory>().Canvas.transform, Panel.transform.parent);
            // Vector3 equality is tolerant: a squared distance under 1e-10 counts as equal. So the
            // spawn must be at the origin within about 1e-5.
            Assert.Equal(Vector3.zero, World.Player.transform.position);
            Assert.False(World.Player.GetComponent<MovementController>().Freeze);

            // Config stays null until a load runs. Two LoadConfig calls are started before either
            // is awaited, and both must finish with the same non-null instance.
            var config = new SingleConfig<PlayerFactorySettings>();
            Assert.Null(config.Config);
            var first = config.LoadConfig().AsTask();
            var second = config.LoadConfig().AsTask();
            World.Await(Task.WhenAll(first, second));
            Assert.NotNull(second.Result);
            Assert.Same(first.Result, second.Result);
        }

        /// <summary>
        /// Walking forward reaches full speed, stops at a wall, and then walking sideways carries
        /// the player off the floor's edge so that they fall.
        /// </summary>
        [Fact]
        public void WalkMovesOnTheFloorStopsAtTheWallAndFallsOffTheEdge()
        {
            using var world = new World();
            world.Do("OpenMovement/Movement 0 1");
            Game.Frames(20);
            // After 20 frames the speed must sit between 2.9 and 3. The upper bound of 3.0001
            // leaves room for float rounding at a top speed of 3.
            Assert.InRange(World.Player.Velocity.magnitude, 2.9f, 3.0001f);
            Game.Frames(120);
            // After 140 frames of walking along +z, the player must be held between z 5.4 and 5.5,
            // where the test expects the wall.
            Assert.InRange(World.Player.transform.position.z, 5.4f, 5.5f);
            world.Do("OpenMovement/Movement up");
            Game.Frames(20);
            // Twenty frames after the input is released, the speed must have fallen below 0.01.
            Assert.True(World.Player.Velocity.magnitude < 0.01f);
            world.Do("OpenMovement/Movement 1 0");
            Game.Frames(250);
            // Input 1 0 moves the player along x. After 250 frames the player must be more than 1
            // unit below the floor.
            Assert.True(World.Player.transform.position.y < -1f);
        }

        /// <summary>
        /// A large look input is given for one frame and then released, and the player walks for 10
        /// frames. The camera must keep the turned angles and sit on the player's camera target.
        /// </summary>
        [Fact]
        public void LookTurnsTheCameraWhileItFollowsThePlayer()
        {
            using var world = new World();
            world.Do("OpenMovement/Watchment 100 -2000", "wait 1", "OpenMovement/Watchment up", "OpenMovement/Movement 0 1", "wait 10");
            var camera = World.Resolve<CameraStateMachine>().Camera.transform;
            // Assert.Equal with a precision of 2 compares after rounding to two decimals. The yaw
            // must settle at 10 degrees.
            Assert.Equal(10f, camera.rotation.eulerAngles.y, 2);
            // A pitch of 90 means the camera looks straight down. The stub's eulerAngles getter
            // then takes its pole branch: f.y near -1 gives -Sign(f.y)*90 = 90, and the yaw is
            // read from the right vector.
            Assert.Equal(90f, camera.rotation.eulerAngles.x, 2);
            Assert.Equal(World.Player.gameObject.GetComponentInChildren<PlayerCameraTarget>().transform.position, camera.position);
        }

        /// <summary>
        /// Toggling battle mode, followed by two frames, must switch every part that
        /// AssertBattleMode checks into battle mode.
        /// </summary>
        [Fact]
        public void ToggleEntersBattleMode()
        {
            using var world = new World();
            world.Do("Debug/ToggleBattleMode", "wait 2");
            AssertBattleMode(true);
        }

        /// <summary>
        /// Checks each part that the battle-mode toggle flips: app and camera states, the player's
        /// controls and animator, how physics is stepped and whether the panel shows. With on set
        /// to false, it expects Testing and OpenMovement.
        /// </summary>
        private static void AssertBattleMode(bool on)
        {
            Assert.Equal(on ? AppStates.BattleState : AppStates.Testing, World.Resolve<AppStateMachine>().CurrentState);
            Assert.Equal(on ? CameraMode.BattleMode : CameraMode.OpenMovement, World.Resolve<CameraStateMachine>().CurrentState);
            Assert.Equal(!on, World.Player.GetComponent<PlayerControlsProvider>().enabled);
            Assert.Equal(!on, World.Player.GetComponent<PlayerAnimator>().Animator.enabled);
            // In battle mode the simulation mode is Script. Engine.RunFrame then calls
            // Physics.Step in neither FixedUpdate nor Update, so no trigger events are raised.
            Assert.Equal(on ? SimulationMode.Script : SimulationMode.FixedUpdate, Physics.simulationMode);
            Assert.Equal(!on, KinematicCharacterSystem.Settings.AutoSimulation);
            Assert.Equal(on, Panel.gameObject.activeInHierarchy);
        }

        /// <summary>
        /// The player walks to the wall and battle mode starts there. The battle camera then moves
        /// diagonally, and the wall must stop it in z while it keeps moving in x.
        /// </summary>
        [Fact]
        public void BattleCameraFliesAndSlidesAlongTheWall()
        {
            using var world = new World();
            world.Do("OpenMovement/Movement 0 1", "wait 150", "OpenMovement/Movement up", "Debug/ToggleBattleMode", "wait 2");
            var camera = World.Resolve<CameraStateMachine>().Camera.transform;
            Assert.True(camera.position.y > 2f); // pushed out of the player's capsule
            world.Do("BattleMode/Movement 0.5 1", "wait 20", "BattleMode/Movement up");
            // After 20 frames of input 0.5 1, the camera must be held between z 5.7 and 5.75 while
            // x has passed 1.5.
            Assert.InRange(camera.position.z, 5.7f, 5.75f);
            Assert.True(camera.position.x > 1.5f);
        }

        /// <summary>
        /// One battle turn: a select followed by a cancel keeps the panel open. Confirm then runs
        /// the Wait action, and the panel comes back with a new offer once the action is over.
        /// </summary>
        [Fact]
        public void BattleTurnChoosesWaitAndRunsIt()
        {
            using var world = new World();
            world.Do("Debug/ToggleBattleMode", "wait 2", "BattleMode/Select 1 0", "BattleMode/Cancel");
            // Offers counts across the whole log, so the count of 2 includes every offer made
            // since boot, not just the one after the cancel.
            Assert.Equal(2, Offers(world));
            Assert.True(Panel.gameObject.activeInHierarchy);
            // One hundred frames after Confirm, the panel must be hidden and the player's current
            // action must be a BattleActionWait.
            world.Do("BattleMode/Confirm", "wait 100");
            Assert.False(Panel.gameObject.activeInHierarchy);
            Assert.IsType<BattleActionWait>(World.Player.GetComponent<PlayerControlledTimelineActor>().CurrentAction);
            // Twenty-five frames later the panel must be shown again, with one more offer logged,
            // which makes three in all.
            world.Do("wait 25");
            Assert.True(Panel.gameObject.activeInHierarchy);
            Assert.Equal(3, Offers(world));
        }

        /// <summary>
        /// The method counts log lines that start with "Battle actions offered: Wait". The log is
        /// never cleared, so each call returns a running total.
        /// </summary>
        private static int Offers(World world) => world.Log.ToString().Split('\n').Count(l => l.StartsWith("Battle actions offered: Wait"));

        /// <summary>
        /// Toggling twice, with two frames after each toggle, must restore every open-movement
        /// setting, and walking must move the player again.
        /// </summary>
        [Fact]
        public void ToggleLeavesBattleModeAndThePlayerWalksAgain()
        {
            using var world = new World();
            world.Do("Debug/ToggleBattleMode", "wait 2", "Debug/ToggleBattleMode", "wait 2");
            AssertBattleMode(false);
            world.Do("OpenMovement/Movement 0 1", "wait 20");
            // Twenty frames of forward input must carry the player past z 0.5.
            Assert.True(World.Player.transform.position.z > 0.5f);
        }

        /// <summary>
        /// Walking forward must go into one location segment's trigger and out again. The log and
        /// the player's current segment must follow both events.
        /// </summary>
        [Fact]
        public void WalkingThroughASegmentTriggerLogsEnteredAndExited()
        {
            using var world = new World();
            // After 30 frames of walking, only the entry may appear in the log, with no exit
            // logged yet.
            world.Do("OpenMovement/Movement 0 1", "wait 30");
            Assert.Contains("Entered TestMiniOffice", world.Log.ToString());
            Assert.DoesNotContain("Exited", world.Log.ToString());
            var checker = World.Player.GetComponent<PlayerLocationChecker>();
            // The private field _currentSegment is read by reflection. It must hold the
            // TestMiniOffice segment while the player is inside.
            var current = typeof(PlayerLocationChecker).GetField("_currentSegment", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal("TestMiniOffice", ((LocationSegment)current.GetValue(checker)).locationID.ToString());
            world.Do("wait 100");
            Assert.Contains("Exited TestMiniOffice", world.Log.ToString());
            // After 100 more frames the exit must be logged and the field must be cleared to null.
            Assert.Null(current.GetValue(checker));
        }

        /// <summary>
        /// After import, each of the two segments must own exactly one trigger. That trigger must
        /// point back to the segment, be its direct child and be on the LocationTrigger layer.
        /// </summary>
        [Fact]
        public void MapImportLinksTriggersToTheirSegmentAndSetsLayers()
        {
            using var world = new World();
            var segments = Object.FindObjectsByType<LocationSegment>();
            Assert.Equal(2, segments.Length);
            foreach (var segment in segments)
            {
                // Assert.Single fails unless there is exactly one trigger, and it returns that
                // trigger.
                var trigger = Assert.Single(segment.triggers);
                Assert.Same(segment, trigger.segment);
                Assert.Same(segment.gameObject, trigger.transform.parent.gameObject);
                Assert.Equal(LayerMask.NameToLayer("LocationTrigger"), trigger.gameObject.layer);
            }
            Assert.Equal(LayerMask.NameToLayer("Environment"), Object.FindAnyObjectByType<InvisibleWall>().gameObject.layer);
        }

        /// <summary>
        /// The player is first walked away from the origin. Creating the manager must put the
        /// player back at the origin at once, and within 3 frames an additive load of
        /// SecondTestingSegment must follow.
        /// </summary>
        [Fact]
        public void PlayerLocationManagerLoadsTheLastLocationAndPlacesThePlayer()
        {
            using var world = new World();
            world.Do("OpenMovement/Movement 0 1", "wait 20", "OpenMovement/Movement up");
            string loaded = null;
            // The handler keeps only the latest load, so the check below sees the last scene
            // loaded during those frames.
            SceneManager.sceneLoaded += (scene, mode) => loaded = $"{scene.name} {mode}";
            new PlayerLocationManager(World.Resolve<ISceneLoader>(), World.Player);
            Assert.Equal(Vector3.zero, World.Player.transform.position);
            Game.Frames(3);
            Assert.Equal("SecondTestingSegment Additive", loaded);
        }

        /// <summary>
        /// Interacting with a test entity must write "Interaction" as the last line of the log.
        /// </summary>
        [Fact]
        public void InteractLogsItsText()
        {
            using var world = new World();
            new GameObject("Entity").AddComponent<TestInteractableEntity>().Interact();
            Assert.EndsWith("Interaction\n", world.Log.ToString());
        }

        /// <summary>
        /// A loaded volume must be placed in the DontDestroyOnLoad scene, and removing it must
        /// destroy it.
        /// </summary>
        [Fact]
        public void VolumeServiceLoadsAndRemovesTheVolume()
        {
            using var world = new World();
            var volumes = World.Resolve<IVolumeService>();
            World.Await(volumes.LoadVolume(VolumeId.MenuRetro));
            var volume = Object.FindAnyObjectByType<UnityEngine.Rendering.Volume>();
            Assert.Equal("DontDestroyOnLoad", volume.gameObject.scene.name);
            volumes.RemoveVolume(VolumeId.MenuRetro);
            // A destroyed object tests false, so this checks that RemoveVolume destroyed the
            // volume.
            Assert.False(volume);
        }

        /// <summary>
        /// A gameplay panel goes under the gameplay canvas and any other panel under the main
        /// canvas. A given parent takes precedence over both.
        /// </summary>
        [Fact]
        public void UIFactoryPutsPanelsOnTheCanvasOrUnderAParent()
        {
            using var world = new World();
            var factory = World.Resolve<IUIFactory>();
            var parent = new GameObject("Parent").transform;
            // The local function loads a panel, waits for it, checks its type and returns the
            // transform that the panel was placed under.
            Transform Load(bool gameplay, Transform under = null)
            {
                var task = factory.LoadPanel(UIPanelType.BattleActionDecision, gameplay, under).AsTask();
                World.Await(task);
                Assert.Equal(UIPanelType.BattleActionDecision, task.Result.PanelType);
                return task.Result.transform.parent;
            }
            Assert.Same(factory.GameplayCanvas.transform, Load(true));
            Assert.Same(factory.Canvas.transform, Load(false));
            Assert.Same(parent, Load(true, parent));
        }

        /// <summary>
        /// Audio test: a one-shot clip plays and then goes back to the pool, a repeating clip stops
        /// when cancelled, a volume change eases toward its target and unloading drops the
        /// partition.
        /// </summary>
        [Fact]
        public void AudioPlaysClipsInMixerGroupsAndEasesParameters()
        {
            using var world = new World();
            var factory = World.Resolve<IAudioFactory>();
            var audio = World.Resolve<IAudioService>();
            World.Await(factory.LoadAudioClips(AudioPartition.SFX));
            Assert.Equal(5, factory.ReferenceDictionary[AudioPartition.SFX][0].Clips.Count);

            audio.PlayOneShot(AudioPartition.SFX, 0, AudioGroupType.SFX, new Vector3(1f, 2f, 3f)).Forget();
            Game.Frames(1);
            // Single throws unless exactly one source is playing one frame after the one-shot
            // starts.
            var source = Object.FindObjectsByType<AudioSource>().Single(s => s.isPlaying);
            Assert.Equal("SFX", source.outputAudioMixerGroup.name);
            Assert.Equal(new Vector3(1f, 2f, 3f), source.transform.position);
            Game.Frames(52);
            Assert.False(source.isPlaying);
            // Fifty-two frames later the source must have stopped, and the pool must hand back
            // that same source for NoBlend.
            Assert.Same(source, World.Resolve<IAudioSourcePool>().GetSource(AudioSourceType.NoBlend));

            var given = new GameObject("Given").AddComponent<AudioSource>();
            // When a source is passed in, the repeating clip plays on it. It must still be playing
            // after 100 frames and must stop within 2 frames of CancelMusic.
            audio.PlayRepeatedly(AudioPartition.SFX, 0, AudioGroupType.Music, given.transform, audioSource: given).Forget();
            Game.Frames(100);
            Assert.True(given.isPlaying);
            audio.CancelMusic(AudioPartition.SFX, 0);
            Game.Frames(2);
            Assert.False(given.isPlaying);

            var called = false;
            var easing = audio.ChangeGroupVolume(AudioGroupType.Master, -80f, 1f, () => called = true).AsTask();
            Game.Frames(25);
            var mixer = source.outputAudioMixerGroup.audioMixer;
            mixer.GetFloat("MasterVolume", out var half);
            // After 25 frames of the easing toward -80, the mixer value must be partway there,
            // between -48 and -32.
            Assert.InRange(half, -48f, -32f);
            World.Await(easing);
            mixer.GetFloat("MasterVolume", out var end);
            // Once the easing task completes, the value must be exactly -80 and the callback must
            // have run.
            Assert.Equal(-80f, end);
            Assert.True(called);

            factory.UnloadAudioClips(AudioPartition.SFX);
            Assert.False(factory.ReferenceDictionary.ContainsKey(AudioPartition.SFX));
        }

        /// <summary>
        /// Particles test: a one-shot emission must deactivate its system after the particles'
        /// lifetime, a looping emission must reuse that pooled system, and releasing the partition
        /// must destroy it.
        /// </summary>
        [Fact]
        public void ParticlesEmitAndReturnToTheirPool()
        {
            using var world = new World();
            var loader = World.Resolve<IParticleLoader>();
            var particles = World.Resolve<IParticleService>();
            var pair = new ParticlePartitionIDPair { Partition = ParticlePartition.DestroyExplosions, ID = 0 };
            World.Await(loader.LoadParticleSystems(ParticlePartition.DestroyExplosions));

            particles.EmitOneShot(pair, 5, new Vector3(0f, 1f, 0f), Quaternion.identity).Forget();
            var system = Object.FindAnyObjectByType<ParticleSystem>();
            // The count is checked in the same frame, so EmitOneShot must emit the 5 particles
            // before it returns.
            Assert.Equal(5, system.particleCount);
            Assert.Equal(new Vector3(0f, 1f, 0f), system.transform.position);
            // Two frames past the particle lifetime, the system's object must be inactive, which
            // means it went back to the pool.
            Game.Frames(system.lifetimeFrames + 2);
            Assert.False(system.gameObject.activeInHierarchy);

            var cancel = new CancellationTokenSource();
            particles.EmitTillCancelled(pair, cancel.Token, Vector3.zero, Quaternion.identity).Forget();
            Game.Frames(10);
            // Assert.Same shows that the looping emission reuses the pooled system rather than
            // making a new one.
            Assert.Same(system, Object.FindAnyObjectByType<ParticleSystem>());
            Assert.True(system.isPlaying);
            cancel.Cancel();
            // After the cancel, the system must stop and deactivate within the lifetime plus 2
            // frames.
            Game.Frames(system.lifetimeFrames + 2);
            Assert.False(system.isPlaying);
            Assert.False(system.gameObject.activeInHierarchy);

            loader.ReleaseParticles(ParticlePartition.DestroyExplosions);
            Assert.False(system);
        }

        /// <summary>
        /// Movement test: the player is driven from code. A velocity added while frozen must leave
        /// the velocity unchanged, and once unfrozen the player must rise and come back down.
        /// </summary>
        [Fact]
        public void MovementByCodeMovesAddsAnImpulseOnceAndFreezes()
        {
            using var world = new World();
            var movement = World.Player.GetComponent<MovementController>();
            // The player's controls provider is turned off, so the movement comes only from the
            // SetInputs call below.
            World.Player.GetComponent<PlayerControlsProvider>().enabled = false;
            var inputs = new AICharacterInputs { MoveVector = new Vector3(-1f, 0f, 0f), Look = Quaternion.identity };
            movement.SetInputs(ref inputs);
            Game.Frames(30);
            Assert.True(World.Player.transform.position.x < -1f);
            // Thirty frames of input -1 0 0 must move the player past x -1 while z stays at 0 to
            // two decimals.
            Assert.Equal(0f, World.Player.transform.position.z, 2);

            movement.Freeze = true;
            var velocity = World.Player.Velocity;
            movement.AddVelocity(new Vector3(0f, 10f, 0f));
            Game.Frames(5);
            // While frozen, adding 10 upward must leave the velocity as it was over 5 frames. The
            // check uses Vector3's tolerant equality.
            Assert.Equal(velocity, World.Player.Velocity);
            movement.Freeze = false;
            Game.Frames(10);
            var top = World.Player.transform.position.y;
            // Within 10 frames of unfreezing, the player must be more than 1 unit up, and after 60
            // more frames back on the ground, below y 0.01.
            Assert.True(top > 1f);
            Game.Frames(60);
            Assert.True(World.Player.transform.position.y < 0.01f);
        }
    }
}
