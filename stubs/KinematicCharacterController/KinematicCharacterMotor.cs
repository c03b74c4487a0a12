// Stand-in for the Kinematic Character Controller motor: ground probing and collide-and-slide capsule moves.
using System.Collections.Generic;
using UnityEngine;

namespace KinematicCharacterController
{
    public struct CharacterTransientGroundingReport
    {
        public bool FoundAnyGround;
        public bool IsStableOnGround;
        public Vector3 GroundNormal;
    }

    public struct HitStabilityReport
    {
        public bool IsStable;
    }

    public class KinematicCharacterMotor : MonoBehaviour
    {
        private const float Skin = 0.01f;
        private const float GroundProbe = 0.1f;
        /// <summary>
        /// This stub fixes the limit at 60 degrees. In KCC, MaxStableSlopeAngle is a public motor
        /// field, 60 by default, that each character can change.
        /// </summary>
        private const float MaxStableSlopeAngle = 60f;
        private const int Iterations = 4;

        public CapsuleCollider Capsule;
        public ICharacterController CharacterController;
        public Vector3 BaseVelocity;
        public CharacterTransientGroundingReport GroundingStatus;
        public CharacterTransientGroundingReport LastGroundingStatus;

        public Vector3 TransientPosition { get; private set; }
        public Quaternion TransientRotation { get; private set; } = Quaternion.identity;
        /// <summary>
        /// Here this is BaseVelocity alone. In KCC, Velocity also adds the velocity of the
        /// rigidbody the character stands on, such as a moving platform.
        /// </summary>
        public Vector3 Velocity => BaseVelocity;
        public Vector3 CharacterUp => TransientRotation * Vector3.up;
        public Vector3 CharacterForward => TransientRotation * Vector3.forward;

        private void Awake()
        {
            TransientPosition = transform.position;
            TransientRotation = transform.rotation;
        }

        private void OnEnable()
        {
            KinematicCharacterSystem.EnsureCreation();
            KinematicCharacterSystem.Register(this);
        }

        private void OnDisable() => KinematicCharacterSystem.Unregister(this);

        public void SetTransientPosition(Vector3 position) => TransientPosition = position;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            TransientPosition = position;
            TransientRotation = rotation;
            transform.SetPositionAndRotation(position, rotation);
        }

        public Vector3 GetDirectionTangentToSurface(Vector3 direction, Vector3 surfaceNormal) =>
            Vector3.Cross(surfaceNormal, Vector3.Cross(direction, CharacterUp)).normalized;

        /// <summary>
        /// One pass here stands for both KCC update phases. It leaves out stair stepping, ledge
        /// handling, moving platforms and pushing rigidbodies, and it never calls
        /// ProcessHitStabilityReport or OnDiscreteCollisionDetected.
        /// </summary>
        internal void Simulate(float dt)
        {
            var controller = CharacterController;
            if (controller == null || Capsule == null)
                return;
            controller.BeforeCharacterUpdate(dt);
            var rotation = TransientRotation;
            controller.UpdateRotation(ref rotation, dt);
            TransientRotation = rotation;
            LastGroundingStatus = GroundingStatus;
            Depenetrate();
            ProbeGround();
            controller.PostGroundingUpdate(dt);
            var velocity = BaseVelocity;
            controller.UpdateVelocity(ref velocity, dt);
            BaseVelocity = velocity;
            Move(BaseVelocity * dt);
            controller.AfterCharacterUpdate(dt);
            transform.SetPositionAndRotation(TransientPosition, TransientRotation);
        }

        private void ProbeGround()
        {
            var up = CharacterUp;
            var report = new CharacterTransientGroundingReport { GroundNormal = up };
            var origin = TransientPosition + up * Skin;
            if (Cast(origin, -up, Skin + GroundProbe, out var hit))
            {
                report.FoundAnyGround = true;
                report.GroundNormal = hit.normal;
                var stability = new HitStabilityReport { IsStable = IsStable(hit.normal) };
                CharacterController.OnGroundHit(hit.collider, hit.normal, hit.point, ref stability);
                report.IsStableOnGround = stability.IsStable;
                if (stability.IsStable)
                    TransientPosition = origin - up * hit.distance;
            }
            GroundingStatus = report;
        }

        private void Move(Vector3 move)
        {
            var up = CharacterUp;
            var position = TransientPosition + up * Skin;
            for (var i = 0; i < Iterations && move.sqrMagnitude > 1e-10f; i++)
            {
                var distance = move.magnitude;
                var direction = move / distance;
                if (!Cast(position, direction, distance + Skin, out var hit))
                {
                    position += move;
                    break;
                }
                var travel = Mathf.Max(0f, hit.distance - Skin);
                position += direction * travel;
                var stability = new HitStabilityReport { IsStable = IsStable(hit.normal) };
                CharacterController.OnMovementHit(hit.collider, hit.normal, hit.point, ref stability);
                var normal = hit.normal;
                if (GroundingStatus.IsStableOnGround && !stability.IsStable)
                {
                    var flat = Vector3.ProjectOnPlane(normal, up);
                    if (flat.sqrMagnitude > 1e-6f)
                        normal = flat.normalized;
                }
                move = Vector3.ProjectOnPlane(direction * (distance - travel), normal);
                if (Vector3.Dot(BaseVelocity, normal) < 0f)
                    BaseVelocity = Vector3.ProjectOnPlane(BaseVelocity, normal);
            }
            TransientPosition = position - up * Skin;
        }

        private void Depenetrate()
        {
            for (var i = 0; i < Iterations; i++)
            {
                var moved = false;
                GetEnds(TransientPosition, out var bottom, out var top);
                foreach (var other in Physics.OverlapCapsule(bottom, top, Capsule.radius, ~0, QueryTriggerInteraction.Ignore))
                {
                    if (IsValid(other) && Physics.ComputePenetration(Capsule, TransientPosition, TransientRotation,
                            other, other.transform.position, other.transform.rotation, out var direction, out var distance) && distance > 1e-4f)
                    {
                        TransientPosition += direction * distance;
                        moved = true;
                    }
                }
                if (!moved)
                    break;
            }
        }

        // The cast reports the nearest hit only, so colliders to ignore are switched off and the cast repeated.
        private bool Cast(Vector3 position, Vector3 direction, float distance, out RaycastHit hit)
        {
            GetEnds(position, out var bottom, out var top);
            var ignored = new List<Collider>();
            try
            {
                for (var i = 0; i < 8 && Physics.CapsuleCast(bottom, top, Capsule.radius, direction, out hit, distance,
                         ~0, QueryTriggerInteraction.Ignore); i++)
                {
                    if (IsValid(hit.collider))
                        return true;
                    hit.collider.enabled = false;
                    ignored.Add(hit.collider);
                }
                hit = default;
                return false;
            }
            finally
            {
                foreach (var collider in ignored)
                    collider.enabled = true;
            }
        }

        private void GetEnds(Vector3 position, out Vector3 bottom, out Vector3 top)
        {
            var center = position + TransientRotation * Capsule.center;
            var half = Vector3.up * Mathf.Max(0f, Capsule.height * 0.5f - Capsule.radius);
            bottom = center - half;
            top = center + half;
        }

        private bool IsStable(Vector3 normal) => Vector3.Angle(normal, CharacterUp) <= MaxStableSlopeAngle;

        private bool IsValid(Collider other) =>
            other.gameObject != gameObject && !other.isTrigger && CharacterController.IsColliderValidForCollisions(other);
    }
}
