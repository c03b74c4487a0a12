/*
 * Battle-mode camera state that turns the camera into a free-flying spectator. The input callbacks
 * bound in EnterState only store the latest movement and look vectors, and LateUpdate reads them
 * each frame to rotate the camera and move it as a sphere of radius _cameraRadius. Each move first
 * pushes the camera out of any geometry it already overlaps, then sweeps it along the wanted
 * displacement with up to three collide-and-slide bounces. EnterState has to run first, since it
 * seeds yaw and pitch from the current rotation and creates the SphereCollider used by the
 * penetration test; ExitState unbinds the same four handlers.
 */
using Code.Infrastructure.Camera;
using Code.Infrastructure.Camera.CameraStates;
using Code.Infrastructure.Generators;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;
using CameraMode = Code.Infrastructure.Camera.CameraMode;

namespace Code.Game.OfficeGame.BattleMode
{
    [State(typeof(CameraMode), typeof(CameraStateMachineContext), ManualInherit = true)]
    public partial class CameraBattleModeState : BaseCameraState
    {
        /// <summary>
        /// Degrees of rotation added per unit of look input; a mouse delta of 20 along x turns the
        /// yaw by 20 × 0.1 = 2 degrees.
        /// </summary>
        [Header("Look Settings")] 
        private float _sensitivityX = 0.1f;
        private float _sensitivityY = 0.1f;

        /// <summary>
        /// Flight speed in units per second of unscaled time, so a full input of length 1 covers 12
        /// units each second.
        /// </summary>
        [Header("Spectator Flight Settings")] 
        private float _moveSpeed = 12.0f;

        /// <summary>
        /// Radius the camera is treated as having in every physics query, and the radius given to
        /// the collider built in EnsureDummySphere.
        /// </summary>
        private float _cameraRadius = 0.25f;
        /// <summary>
        /// ~0 sets every bit, so all layers count as obstacles.
        /// </summary>
        private LayerMask _obstacleMask = ~0;

        /// <summary>
        /// Accumulated yaw in x and pitch in y, in degrees, kept here rather than read back from
        /// the transform so pitch can be clamped without Euler wraparound.
        /// </summary>
        private Vector2 _rotation = Vector2.zero;
        /// <summary>
        /// _mouseDelta and _movement hold the last values reported by the input callbacks;
        /// LateUpdate reads them without clearing, so they persist until a cancel callback zeroes
        /// them.
        /// </summary>
        private Vector2 _mouseDelta;
        private Vector2 _movement;
        private float _verticalMovement;

        /// <summary>
        /// Gap left between the sphere and a surface after a hit or a push-out, so the next frame's
        /// queries do not start already touching.
        /// </summary>
        private const float SKIN_WIDTH = 0.015f;
        /// <summary>
        /// Caps the sweep iterations per frame in CollideAndSlide.
        /// </summary>
        private const int MAX_SLIDE_BOUNCES = 3;

        /// <summary>
        /// Reused result buffer; OverlapSphereNonAlloc fills at most its 8 slots, so further
        /// overlapping colliders are ignored that frame.
        /// </summary>
        private readonly Collider[] _overlapBuffer = new Collider[8];
        /// <summary>
        /// Collider on the camera object, needed because Physics.ComputePenetration works on a pair
        /// of colliders; set up once by EnsureDummySphere.
        /// </summary>
        private SphereCollider _dummySphere;

        public CameraBattleModeState(CameraStateMachineContext context) : base(context) { }

        public override CameraMode MyState => CameraMode.BattleMode;

        public override UniTask EnterState()
        {
            Context.InputService.BindActionPerformed(
                (int)Code.Infrastructure.Input.ActionMappings.BattleMode,
                (int)Code.Infrastructure.Input.BattleModeActions.Movement,
                SetMovement
            );
            
            Context.InputService.BindActionCancelled(
                (int)Code.Infrastructure.Input.ActionMappings.BattleMode,
                (int)Code.Infrastructure.Input.BattleModeActions.Movement,
                ResetMovement
            );
            
            Context.InputService.BindActionPerformed(
                (int)Code.Infrastructure.Input.ActionMappings.BattleMode,
                (int)Code.Infrastructure.Input.BattleModeActions.Watchment,
                LookPerformed
            );
            
            Context.InputService.BindActionCancelled(
                (int)Code.Infrastructure.Input.ActionMappings.BattleMode,
                (int)Code.Infrastructure.Input.BattleModeActions.Watchment,
                LookCancelled
            );

            // Seeds yaw and pitch from the current camera rotation so entering the mode does not
            // snap the view.
            var camTransform = Context.cameraLoadedData.Camera.transform;
            var euler = camTransform.rotation.eulerAngles;
            _rotation.x = euler.y;
            // eulerAngles reports pitch in 0 to 360; values above 180 map back to negative, e.g.
            // 350 becomes -10, so the ±89.9 clamp in LateUpdate works on it.
            _rotation.y = euler.x > 180f ? euler.x - 360f : euler.x;

            // The sphere keeps the camera about _cameraRadius from surfaces, so a near plane at or
            // beyond that distance could cut into nearby walls; it is lowered to 0.05 in that
            // case.
            if (Context.cameraLoadedData.Camera.nearClipPlane >= _cameraRadius)
                Context.cameraLoadedData.Camera.nearClipPlane = 0.05f;

            EnsureDummySphere(camTransform);

            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Unbinds the same action and handler pairs EnterState bound; the stored _movement and
        /// _mouseDelta values are left unchanged.
        /// </summary>
        public override UniTask ExitState()
        {
            Context.InputService.UnbindActionPerformed(
                (int)Code.Infrastructure.Input.ActionMappings.BattleMode,
                (int)Code.Infrastructure.Input.BattleModeActions.Movement,
                SetMovement
            );
            
            Context.InputService.UnbindActionCancelled(
                (int)Code.Infrastructure.Input.ActionMappings.BattleMode,
                (int)Code.Infrastructure.Input.BattleModeActions.Movement,
                ResetMovement
            );
            
            Context.InputService.UnbindActionPerformed(
                (int)Code.Infrastructure.Input.ActionMappings.BattleMode,
                (int)Code.Infrastructure.Input.BattleModeActions.Watchment,
                LookPerformed
            );
            
            Context.InputService.UnbindActionCancelled(
                (int)Code.Infrastructure.Input.ActionMappings.BattleMode,
                (int)Code.Infrastructure.Input.BattleModeActions.Watchment,
                LookCancelled
            );
            
            return UniTask.CompletedTask;
        }
        
        private void SetMovement(InputAction.CallbackContext obj) => _movement = obj.ReadValue<Vector2>();
        private void ResetMovement(InputAction.CallbackContext obj) => _movement = Vector2.zero;

        private void LookCancelled(InputAction.CallbackContext obj) => _mouseDelta = Vector2.zero;

        private void LookPerformed(InputAction.CallbackContext obj) => _mouseDelta = obj.ReadValue<Vector2>();

        public override void Update()
        {
            
        }
        
        /// <summary>
        /// Runs the whole look-and-move step after other updates, using unscaled frame time so the
        /// camera still flies when Time.timeScale is changed or zero.
        /// </summary>
        public override void LateUpdate()
        {
            var camTransform = Context.cameraLoadedData.Camera.transform;
            float dt = Time.unscaledDeltaTime;

            // ── Look ──────────────────────────────────────────────────────
            _rotation.x += _mouseDelta.x * _sensitivityX;
            _rotation.y -= _mouseDelta.y * _sensitivityY;
            // Clamped just short of ±90 so the view cannot flip over the pole.
            _rotation.y = Mathf.Clamp(_rotation.y, -89.9f, 89.9f);
            // Rotation is rebuilt from pitch and yaw with zero roll every frame.
            camTransform.rotation = Quaternion.Euler(_rotation.y, _rotation.x, 0f);

            // ── Move ──────────────────────────────────────────────────────
            var move = camTransform.forward   * _movement.y
                       + camTransform.right   * _movement.x;

            // Diagonal input such as (1, 1) gives a length of about 1.41 and is scaled back to 1
            // so it is no faster; shorter analog vectors keep their length and give slower flight.
            if (move.sqrMagnitude > 1f)
                move.Normalize();

            var position = camTransform.position;

            // 1. de-penetrate existing overlap before anything else
            position = Depenetrate(position);

            // 2. attempt the move with collide-and-slide
            if (move.sqrMagnitude > 0.0001f)
            {
                // Only moves whose squared length is above 0.0001, i.e. length over 0.01, get
                // swept; at 60 fps a full input gives 12 × 0.0167 ≈ 0.2 units this frame.
                var displacement = move * (_moveSpeed * dt);
                position = CollideAndSlide(position, displacement);
            }

            // Written back once per frame, so the push-out still applies on frames without
            // movement input.
            camTransform.position = position;
        }
        
        // Pushes the camera out if it is already inside geometry (e.g. spawned inside a wall)
        private Vector3 Depenetrate(Vector3 position)
        {
            // Uses the same radius and mask as the sweep and ignores trigger colliders.
            var count = Physics.OverlapSphereNonAlloc(position, _cameraRadius, _overlapBuffer, _obstacleMask, QueryTriggerInteraction.Ignore);

            for (int i = 0; i < count; i++)
            {
                var hit = _overlapBuffer[i];
                // Skips the camera's own collider if the query returns it.
                if (hit == _dummySphere)
                    continue;

                // Each call gets the already-shifted position, so every overlap is resolved from
                // where the previous one left the camera.
                if (Physics.ComputePenetration(
                        _dummySphere, position, Quaternion.identity,
                        hit, hit.transform.position, hit.transform.rotation,
                        out var penetrationDir, out var penetrationDist))
                {
                    // Shifts along the separation direction by the overlap depth plus SKIN_WIDTH;
                    // a 0.1 deep overlap gives a 0.115 shift.
                    position += penetrationDir * (penetrationDist + SKIN_WIDTH);
                }
            }

            return position;
        }

        // Slides along surfaces rather than stopping dead
        private Vector3 CollideAndSlide(Vector3 position, Vector3 displacement)
        {
            // remaining is the part of the displacement still to travel; each hit replaces it with
            // its slide component.
            var remaining = displacement;
            var lastNormal = Vector3.zero;

            // Each pass sweeps along remaining: a clear sweep applies all of it and stops, while a
            // hit advances to the surface and redirects the rest.
            for (int bounce = 0; bounce < MAX_SLIDE_BOUNCES; bounce++)
            {
                var moveMag = remaining.magnitude;
                if (moveMag < 0.0001f)
                    break;

                var moveDir = remaining / moveMag;

                // The cast reaches SKIN_WIDTH past the move, so a surface just beyond the end
                // still stops the camera SKIN_WIDTH short of it.
                if (Physics.SphereCast(position, _cameraRadius, moveDir,
                        out var hit, moveMag + SKIN_WIDTH,
                        _obstacleMask, QueryTriggerInteraction.Ignore))
                {
                    // advance to just before the hit surface
                    var safeDist = Mathf.Max(0f, hit.distance - SKIN_WIDTH);
                    position += moveDir * safeDist;

                    // project leftover onto the surface plane to get the slide direction
                    var fraction       = moveMag > 0f ? safeDist / moveMag : 0f;
                    // fraction is the share of the move already used; moveMag 0.2 and hit.distance
                    // 0.1 give safeDist 0.085, fraction 0.425, so leftover is 57.5% of remaining.
                    var leftover       = remaining * (1f - fraction);

                    // The first hit removes the component pointing into the wall; lastNormal keeps
                    // this first wall's normal for both later bounces.
                    if (bounce == 0)
                    {
                        // single-wall projection
                        remaining  = Vector3.ProjectOnPlane(leftover, hit.normal);
                        lastNormal = hit.normal;
                    }
                    else
                    {
                        // second wall hit => project along the crease between the two surfaces
                        var crease     = Vector3.Cross(lastNormal, hit.normal).normalized;
                        // The cross product of the two normals is the line both walls share, and
                        // only leftover along it is kept; parallel normals give a zero crease, so
                        // remaining becomes zero and the next pass exits.
                        remaining      = crease * Vector3.Dot(leftover, crease);
                    }
                }
                else
                {
                    // no collision along this ray, move freely
                    position += remaining;
                    break;
                }
            }

            // If all three passes hit something, whatever is still in remaining is dropped.
            return position;
        }

        private void EnsureDummySphere(Transform camTransform)
        {
            // The body runs only while no collider is stored; later entries reuse the same one.
            if (_dummySphere != null) return;

            // Reuses a SphereCollider already on the camera before adding a new one.
            _dummySphere = camTransform.GetComponent<SphereCollider>();
            if (_dummySphere == null)
                _dummySphere = camTransform.gameObject.AddComponent<SphereCollider>();

            // Matches the query radius so the penetration test uses the same sphere as the overlap
            // and the cast.
            _dummySphere.radius    = _cameraRadius;
            _dummySphere.isTrigger = true; // doesn't interfere with physics but is still queryable
        }
    }
}
