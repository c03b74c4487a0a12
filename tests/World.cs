// The world that play/ builds, booted for one test, with the console captured.
using System;
using System.IO;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using KinematicCharacterController;
using Play;
using Reflex.Core;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Boots the game with console output redirected, and disposing it fails the test if anything
    /// reached standard error. Tests run one at a time because the console and game state are
    /// shared.
    /// </summary>
    public sealed class World : IDisposable
    {
        public readonly StringWriter Log = new();
        private readonly StringWriter _errors = new();

        public World(int frames = 60)
        {
            // Output is redirected before booting so that boot messages land in Log too.
            Console.SetOut(Log);
            Console.SetError(_errors);
            Game.Boot();
            Game.Frames(frames);
        }

        public static T Resolve<T>() => Container.RootContainer.Resolve<T>();
        public static KinematicCharacterMotor Player => Object.FindAnyObjectByType<KinematicCharacterMotor>();

        public void Do(params string[] lines)
        {
            foreach (var line in lines) Game.Execute(line);
        }

        public static void Await(UniTask task) => Await(task.AsTask());

        /// <summary>
        /// Advances at most 200 frames, stopping as soon as the task completes. GetResult then
        /// rethrows any exception the task ended with.
        /// </summary>
        public static void Await(Task task)
        {
            for (int i = 0; i < 200 && !task.IsCompleted; i++) Game.Frames(1);
            task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Asserts that nothing was written to the error stream during the test.
        /// </summary>
        public void Dispose() => Assert.Equal("", _errors.ToString());
    }
}
