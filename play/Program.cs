/*
 * The start: does the host's part of Unity for this game. It fills the layer table, the Addressables
 * catalog (configs, the input action asset, prefabs) and the scenes as Unity's assets would, loads the
 * boot scene, builds the root container from PapaInstaller, runs frames, and turns typed lines into input.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Code.Game;
using Code.Game.Cleaning.Player;
using Code.Game.Gameplay.Player;
using Code.Game.Gameplay.Player.Factory;
using Code.Game.OfficeGame.Location;
using Code.Game.TestingLevel;
using Code.Infrastructure.App;
using Code.Infrastructure.Audio;
using Code.Infrastructure.Camera;
using Code.Infrastructure.Input;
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
using Reflex.Core;
using TinyGoose.Tremble;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Play
{
    /// <summary>
    /// Acts as the host: Boot sets up engine tables, the asset catalog and scenes, then builds the
    /// root container; Execute turns one text line into frames, a state dump or an input action.
    /// </summary>
    public static class Game
    {
        /// <summary>
        /// Null until Boot calls FillCatalog, so Execute fails on an input action before Boot has
        /// run.
        /// </summary>
        public static InputActionAsset Input { get; private set; }

        public static void Main()
        {
            // Boot runs once, before any line is read, so every command acts on the booted game.
            Boot();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Only a # in the first character marks a comment; a line with spaces before its #
                // is executed.
                if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                Execute(line);
            }
        }

        public static void Boot()
        {
            // The engine is reset before anything is registered. Layer 6 must be named
            // "Environment" before the Testing scene loads, because BuildTesting looks that layer
            // up by name.
            Engine.Reset();
            Engine.Layers[6] = "Environment";
            Engine.Layers[7] = "LocationTrigger";
            // The catalog is filled before the Boot scene loads, so configs and prefabs are
            // registered before anything tries to load them.
            FillCatalog();
            // Scene builders are stored as lambdas and run when their scene is loaded; Boot
            // creates a Canvas and the Project object that carries PapaInstaller.
            Engine.Scenes["Boot"] = () =>
            {
                new GameObject("Canvas").AddComponent<Canvas>();
                var project = new GameObject("Project");
                project.AddComponent<PapaInstaller>();
            };
            Engine.Scenes["Testing"] = BuildTesting;
            // The first segment has only a trigger, because wallCenter is null; the second also
            // gets an invisible wall centred at x = -7.
            Engine.Scenes["FirstTestingSegment"] = () => ImportSegment("FirstTestingSegment", LocationIDs.TestMiniOffice,
                new Vector3(0f, 1f, 3f), new Vector3(4f, 2f, 2f), null);
            Engine.Scenes["SecondTestingSegment"] = () => ImportSegment("SecondTestingSegment", LocationIDs.TestOffice,
                new Vector3(-4f, 1f, 0f), new Vector3(2f, 2f, 4f), new Vector3(-7f, 1f, 0f));
            SceneManager.LoadScene("Boot");
            // This relies on the Boot builder's objects existing right after LoadScene, because
            // the root container is built from the PapaInstaller that the builder created.
            ReflexSceneManager.BuildProjectContainer(Object.FindAnyObjectByType<PapaInstaller>().gameObject);
        }

        public static void Frames(int count)
        {
            // A count of zero or less runs no frames.
            for (int i = 0; i < count; i++) Engine.RunFrame();
        }

        /// <summary>One typed line: an input action, `wait N` or `show`.</summary>
        public static void Execute(string line)
        {
            // Repeated spaces produce no empty words; tabs are not treated as separators.
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            if (words[0] == "wait")
            {
                // Needs exactly one non-negative integer: "wait 10" runs 10 frames, while "wait",
                // "wait -1" and "wait x" print the usage text.
                if (words.Length == 2 && int.TryParse(words[1], out var frames) && frames >= 0) Frames(frames);
                else Console.WriteLine("usage: wait N (a number of frames)");
                return;
            }
            if (words[0] == "show")
            {
                Show();
                return;
            }
            var names = words[0].Split('/');
            // Needs exactly one slash: "a/b/c" splits into three parts and gives null. An unknown
            // map name also gives null through the ?. operator.
            var action = names.Length == 2 ? Input.FindActionMap(names[0])?.FindAction(names[1]) : null;
            if (action == null)
            {
                Console.WriteLine($"no such action: {words[0]} (write <Map>/<Action> [x y], <Map>/<Action> up, wait N or show)");
                return;
            }
            // Only the exact two-word form "<Map>/<Action> up" counts as a release; "up" with more
            // words is parsed as numbers and fails.
            var release = words.Length == 2 && words[1] == "up";
            var value = Vector2.zero;
            // Three forms are accepted: one word performs with (0, 0); "up" releases; two
            // invariant-culture floats set the vector, e.g. "0.5 -1" gives (0.5, -1), but "0,5" is
            // rejected. When the first float parses and the second fails, the usage text is still
            // printed.
            if (!release && words.Length != 1 && !(words.Length == 3
                    && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value.x)
                    && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out value.y)))
            {
                Console.WriteLine($"usage: {words[0]} [x y] or {words[0]} up");
                return;
            }
            // This only warns; the call below still runs.
            if (!action.enabled) Console.WriteLine($"{words[0]} does nothing now: its map is disabled");
            if (release) action.Cancel();
            else action.Perform(value);
        }

        /// <summary>
        /// Resolves both state machines from the root container, so it needs Boot to have built
        /// that container. Player and camera lines are printed only when such an object exists,
        /// because Unity's bool test is false for a missing object.
        /// </summary>
        private static void Show()
        {
            var root = Container.RootContainer;
            var camera = root.Resolve<CameraStateMachine>();
            Console.WriteLine($"app: {root.Resolve<AppStateMachine>().CurrentState}, camera: {camera.CurrentState}");
            var player = Object.FindAnyObjectByType<KinematicCharacterMotor>();
            if (player) Console.WriteLine($"player: {Format(player.transform)}");
            var view = Object.FindAnyObjectByType<UnityEngine.Camera>();
            if (view) Console.WriteLine($"camera: {Format(view.transform)}");
        }

        private static string Format(Transform t)
        {
            var p = t.position;
            var r = t.rotation.eulerAngles;
            // Positions get two decimals and Euler angles one, with a '.' in any culture; a
            // position of (1.234, 0, -2) prints as (1.23, 0.00, -2.00).
            return FormattableString.Invariant($"position ({p.x:0.00}, {p.y:0.00}, {p.z:0.00}), rotation ({r.x:0.0}, {r.y:0.0}, {r.z:0.0})");
        }

        /// <summary>
        /// Each config is registered under the key its Config attribute names. Many-configs get a
        /// per-item key and carry that path as a label, which is the label AudioFactory loads
        /// AudioReference assets by.
        /// </summary>
        private static void FillCatalog()
        {
            Input = ScriptableObject.CreateInstance<InputActionAsset>();
            // Indexed by each ActionMappings value cast to int, so its order and length must
            // follow that enum. The null entry yields a map with no actions.
            var actions = new[] { typeof(DebugActions), typeof(OpenMovementActions), typeof(BattleModeActions), null };
            foreach (var map in EnumUtil.GetValues<ActionMappings>())
            {
                // Maps are added in enum order, and action names are added in declaration order,
                // matching the indexes that InputService.EnableMap and GetAction use.
                var actionMap = Input.AddActionMap(map.ToString());
                if (actions[(int)map] != null)
                    foreach (var name in Enum.GetNames(actions[(int)map])) actionMap.AddAction(name);
            }
            // InputService.LoadConfigs reads the asset back from this config.
            Config<InputSettings>("Configs/Input/InputSettings").InputActions = Input;

            var camera = new GameObject("Main Camera");
            camera.AddComponent<UnityEngine.Camera>();
            camera.AddComponent<AudioListener>();
            // CameraFactory instantiates this prefab, a camera with an audio listener, and keeps
            // the instance across scene loads.
            Config<CameraFactorySettings>("Configs/Camera/CameraFactory").Camera = Prefab("Prefabs/Camera", camera);
            Config<PlayerFactorySettings>("Configs/Gameplay/PlayerFactory").Player = Prefab("Prefabs/Player", MakePlayer());

            var canvas = Config<CanvasSettings>("Configs/UI/CanvasSettings");
            canvas.RenderMode = RenderMode.ScreenSpaceCamera;
            canvas.ReferenceResolutionX = 1920;
            canvas.ReferenceResolutionY = 1080;
            canvas.PlaneDistance = 1f;
            var panel = new GameObject("BattleActionDecisionPanel");
            panel.AddComponent<BattleActionDecisionPanel>();
            // The panel is deactivated before it becomes a prefab, so instances start hidden.
            panel.SetActive(false);
            // Keyed per item and labelled with the UIPanelSettings path, so it is found by label
            // rather than by key.
            var panelSettings = Config<UIPanelSettings>("Prefabs/BattleActionDecisionPanelSettings", "Configs/UI/UIPanelSettings");
            panelSettings.Prefab = Prefab("Prefabs/BattleActionDecisionPanel", panel);
            panelSettings.UIPanelType = UIPanelType.BattleActionDecision;

            var volume = new GameObject("MenuRetroVolume");
            volume.AddComponent<UnityEngine.Rendering.Volume>();
            var volumeSettings = Config<VolumeSettings>("Configs/PostProcessing/MenuRetro", "Configs/PostProcessing/VolumeSetting");
            volumeSettings.prefab = Prefab("Prefabs/MenuRetroVolume", volume);
            volumeSettings.doNotDestroyOnLoad = true;

            foreach (var id in EnumUtil.GetValues<SceneId>())
            {
                // Each SceneId gets a config whose scene reference is keyed by the id's name, the
                // same kind of name the scene builders in Boot are stored under.
                var scene = Config<SceneSettings>("Configs/SceneLoader/" + id, "Configs/SceneLoader/SceneSettings");
                scene.id = id;
                scene.scene = new AssetReference(id.ToString());
            }

            var mixer = new AudioMixer { name = "Mixer" };
            foreach (var group in EnumUtil.GetValues<AudioGroupType>())
            {
                mixer.AddGroup(group.ToString());
                // Each group gets a "<group>Volume" parameter at 0, the name
                // AudioService.ChangeGroupVolume builds. Play finds the group by the same name.
                mixer.SetFloat(group + "Volume", 0f);
            }
            var audio = Config<AudioServiceSettings>("Configs/Audio/AudioServiceSettings");
            audio.mixer = Prefab("Audio/Mixer", mixer);
            // Array position i must hold AudioSourceType i, since AudioSourcePool casts each index
            // back to the type; Full3D sources are fully spatial and all others are 2D.
            audio.sourcePrefabs = EnumUtil.GetValues<AudioSourceType>().Select(type =>
            {
                var source = new GameObject(type + "Source").AddComponent<AudioSource>();
                source.spatialBlend = type == AudioSourceType.Full3D ? 1f : 0f;
                return Prefab("Prefabs/Audio/" + type, source.gameObject);
            }).ToArray();
            foreach (var partition in EnumUtil.GetValues<AudioPartition>())
            {
                // The id stays 0, so each partition holds one reference under id 0 in
                // AudioFactory's dictionary.
                var clip = Config<AudioReference>($"Audio/{partition}/0", "Configs/Audio/AudioReference");
                clip.partition = partition;
                // The base clip is 44100 samples at 44100 Hz, one second of mono; each LOD clip
                // below has 22050 samples, half a second.
                clip.clip = Prefab($"Audio/{partition}/0.wav", AudioClip.Create($"{partition}0", 44100, 1, 44100, false));
                clip.lodClips = EnumUtil.GetValues<AudioLODLevel>()
                    .Select(level => Prefab($"Audio/{partition}/0.{level}.wav", AudioClip.Create($"{partition}0{level}", 22050, 1, 44100, false)))
                    .ToArray();
            }

            foreach (var partition in EnumUtil.GetValues<ParticlePartition>())
            {
                var particles = new GameObject(partition + "Particles").AddComponent<ParticleSystem>();
                var info = Config<ParticleInfo>($"Particles/{partition}/0", "Configs/Particles/ParticleInfo");
                info.partition = partition;
                info.prefab = Prefab($"Prefabs/Particles/{partition}", particles.gameObject);
            }
        }

        /// <summary>
        /// The capsule is centred at y = 1 with height 2, so it spans y = 0 to 2 and the object's
        /// origin sits at the feet; the camera target sits 1.6 above the origin.
        /// </summary>
        private static GameObject MakePlayer()
        {
            var player = new GameObject("Player");
            var capsule = player.AddComponent<CapsuleCollider>();
            capsule.center = new Vector3(0f, 1f, 0f);
            capsule.radius = 0.5f;
            capsule.height = 2f;
            var motor = player.AddComponent<KinematicCharacterMotor>();
            motor.Capsule = capsule;
            var movement = player.AddComponent<MovementController>();
            movement.Motor = motor;
            // The movement controller goes into a private field by reflection, as
            // PlayerControlsProvider exposes no setter here.
            Set(player.AddComponent<PlayerControlsProvider>(), "movementController", movement);
            player.AddComponent<PlayerLocationChecker>();
            var animator = player.AddComponent<Animator>();
            player.AddComponent<PlayerAnimator>().Animator = animator;
            player.AddComponent<PlayerControlledTimelineActor>().animator = animator;
            player.AddComponent<BattleActionWait>();
            var cameraTarget = new GameObject("CameraTarget");
            cameraTarget.transform.SetParent(player.transform);
            cameraTarget.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            cameraTarget.AddComponent<PlayerCameraTarget>();
            return player;
        }

        private static void BuildTesting()
        {
            var spawn = new GameObject("PlayerSpawnPoint").transform;
            // The spawn is at the origin, level with the floor's top face.
            spawn.position = new Vector3(0f, 0f, 0f);
            var scope = new GameObject("SceneScope");
            scope.AddComponent<SceneScope>();
            Set(scope.AddComponent<TestingLevelSceneInstaller>(), "testingLevelData", new TestingLevelData { playerSpawnPoint = spawn });
            // The floor is 1 thick and centred at y = -0.5, so its top face is at y = 0. The wall
            // spans z = 6 to 6.5.
            Box("Floor", new Vector3(0f, -0.5f, 0f), new Vector3(16f, 1f, 16f)).layer = LayerMask.NameToLayer("Environment");
            Box("Wall", new Vector3(0f, 1.5f, 6.25f), new Vector3(6f, 3f, 0.5f)).layer = LayerMask.NameToLayer("Environment");
        }

        /// <summary>Builds a segment scene as Tremble imports a map: worldspawn, brushes, then the processors.</summary>
        private static void ImportSegment(string name, LocationIDs location, Vector3 triggerCenter, Vector3 triggerSize, Vector3? wallCenter)
        {
            // Order matters: brushes are parented under the root first, each
            // IOnImportFromMapEntity component then receives its entity, worldspawn is processed
            // on the root, and only then is each brush processed.
            var map = new MapBsp();
            var root = new GameObject(name);
            root.AddComponent<LocationSegment>().locationID = location;
            var brushes = new List<(BspEntity, GameObject)>();
            // For the first segment the trigger centred at (0, 1, 3) with size (4, 2, 2) spans x
            // -2..2, y 0..2 and z 2..4.
            var trigger = Box("func_LocationSegmentTrigger", triggerCenter, triggerSize);
            trigger.GetComponent<BoxCollider>().isTrigger = true;
            trigger.AddComponent<LocationSegmentTrigger>();
            brushes.Add((Entity("func_LocationSegmentTrigger"), trigger));
            // The pattern unwraps the nullable, so the wall is built only when a centre was
            // passed.
            if (wallCenter is { } center)
            {
                var wall = Box("func_InvisibleWall", center, new Vector3(0.5f, 3f, 16f));
                wall.AddComponent<InvisibleWall>();
                brushes.Add((Entity("func_InvisibleWall"), wall));
            }
            var processor = new LocationSegmentPreProcessor();
            var worldspawn = Entity("worldspawn");
            foreach (var (entity, brush) in brushes)
            {
                brush.transform.SetParent(root.transform);
                foreach (var imported in brush.GetComponents<IOnImportFromMapEntity>()) imported.OnImportFromMapEntity(map, entity);
            }
            processor.ProcessWorldSpawnProperties(map, worldspawn, root);
            foreach (var (entity, brush) in brushes) processor.ProcessBrushEntity(map, entity, brush);
        }

        private static BspEntity Entity(string classname)
        {
            // The entity carries only a classname key.
            var entity = new BspEntity();
            entity.KeyValues["classname"] = classname;
            return entity;
        }

        private static GameObject Box(string name, Vector3 center, Vector3 size)
        {
            var box = new GameObject(name);
            box.transform.position = center;
            // The collider keeps its zero local centre, so the box is centred on the given
            // position.
            box.AddComponent<BoxCollider>().size = size;
            return box;
        }

        private static T Config<T>(string key, params string[] labels) where T : ScriptableObject
        {
            var config = ScriptableObject.CreateInstance<T>();
            // The config's name is its catalog key; labels are optional.
            config.name = key;
            Addressables.AddToCatalog(key, config, labels);
            return config;
        }

        private static AssetReference Prefab(string key, Object asset)
        {
            Addressables.AddToCatalog(key, asset);
            // The returned reference uses the same key, so loading it yields the asset registered
            // on the line above.
            return new AssetReference(key);
        }

        /// <summary>Sets a private [SerializeField] field, as Unity's loader does.</summary>
        private static void Set(object component, string field, object value) =>
            component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
    }
}
