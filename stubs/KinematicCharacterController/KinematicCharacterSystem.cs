// Stand-in for the Kinematic Character Controller system: a hidden object that simulates every motor each physics step.
using System.Collections.Generic;
using UnityEngine;

namespace KinematicCharacterController
{
    public class KCCSettings
    {
        public bool AutoSimulation = true;
        /// <summary>
        /// Interpolate is never read in this stub, so transforms jump once per physics step. KCC
        /// with Interpolate on smooths them between steps.
        /// </summary>
        public bool Interpolate = true;
    }

    public class KinematicCharacterSystem : MonoBehaviour
    {
        private static readonly List<KinematicCharacterMotor> Motors = new();
        private static KinematicCharacterSystem _instance;

        public static KCCSettings Settings { get; private set; } = new();

        public static void EnsureCreation()
        {
            if (_instance)
                return;
            var systemObject = new GameObject("KinematicCharacterSystem");
            DontDestroyOnLoad(systemObject);
            Settings = new KCCSettings();
            _instance = systemObject.AddComponent<KinematicCharacterSystem>();
        }

        internal static void Register(KinematicCharacterMotor motor)
        {
            if (!Motors.Contains(motor))
                Motors.Add(motor);
        }

        internal static void Unregister(KinematicCharacterMotor motor) => Motors.Remove(motor);

        private void FixedUpdate()
        {
            Motors.RemoveAll(m => !m);
            if (!Settings.AutoSimulation)
                return;
            foreach (var motor in Motors.ToArray())
                if (motor && motor.enabled)
                    motor.Simulate(Time.fixedDeltaTime);
        }
    }
}
