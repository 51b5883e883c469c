/*
 * Simulation is the per-step entry point. It rebuilds the ray origins from the collider's current
 * bounds, clears the flags, clips the move first on x and then on y, applies the move, and finally
 * refreshes the free distances. Ray spacing is computed once in Awake, so CalculateRaySpacing must
 * be called again if the collider's size changes. Callers read the results from the public
 * collisions struct after each call.
 */
using UnityEngine;

namespace balmy
{
    // Kinematic 2-D mover: moves the transform by the displacement it is given and stops it at the colliders of
    // collisionMask, cast as rays from the edges of its BoxCollider (world axis-aligned, shrunk by the skin width).
    // Each step it also measures the free distance on every side ("d" = detection) for wall slides, wall jumps, rolls,
    // swings and the drone AI.
    public class PhysicsController : MonoBehaviour
    {
        /// <summary>
        /// Only colliders on these layers stop movement and count for detection.
        /// </summary>
        public LayerMask collisionMask;
        /// <summary>
        /// When false, Simulation leaves the transform alone but still fills in the detection data.
        /// </summary>
        public bool movementEnabled = true;
        public CollisionInfo collisions;

        /// <summary>
        /// Rays start this far inside the box so that they never begin inside a touching surface;
        /// each hit distance has this subtracted, so the box comes to rest about skinWidth from a
        /// wall.
        /// </summary>
        private const float skinWidth = 0.015f;
        private const int horizontalRayCount = 4; // 0-1 are the foot rays
        private const int verticalRayCount = 4;
        /// <summary>
        /// This caps the length of the detection rays and is the value a distance keeps when
        /// nothing is hit.
        /// </summary>
        private const float distanceMax = 100f;
        /// <summary>
        /// A side counts as detected when its free distance is below this value.
        /// </summary>
        [SerializeField] private float detectionLength = 0.25f;

        private BoxCollider boxCollider;
        private RaycastOrigins raycastOrigins;
        private float horizontalRaySpacing;
        private float verticalRaySpacing;

        private struct RaycastOrigins
        {
            public Vector3 topLeft, topRight, bottomLeft, bottomRight;
        }

        public struct CollisionInfo
        {
            /// <summary>
            /// The plain flags mean this step's move was stopped on that side; the d flags mean
            /// something lies within detectionLength.
            /// </summary>
            public bool above, below, left, right;
            public bool dAbove, dBelow, dLeft, dRight, dAboveLeft, dAboveRight, dBelowLeft, dBelowRight;
            public float aboveDistance, belowDistance, leftDistance, rightDistance;
            /// <summary>
            /// Each array has one entry per horizontal ray, from the bottom (index 0) to the top,
            /// and Detection overwrites every entry each step.
            /// </summary>
            public float[] dLeftDistances, dRightDistances;
            public RaycastHit hitInfo;

            public void Reset()
            {
                above = below = left = right = false;
                dAbove = dBelow = dLeft = dRight = dAboveLeft = dAboveRight = dBelowLeft = dBelowRight = false;
                // The distances and per-ray arrays are not cleared here, because Detection
                // rewrites all of them on every step.
                hitInfo = default(RaycastHit);
            }
        }

        private void Awake()
        {
            boxCollider = GetComponent<BoxCollider>();
            // The arrays are created once so that Detection can refill them without allocating.
            collisions.dLeftDistances = new float[horizontalRayCount];
            collisions.dRightDistances = new float[horizontalRayCount];
            CalculateRaySpacing();
        }

        // while movement is disabled (wormhole, roll, swing, death) the transform is moved by others: only detect
        public void Simulation(Vector3 _moveAmount)
        {
            // The origins must match the current position before casting, because others may have
            // moved the transform since the last step.
            UpdateRaycastOrigins();
            collisions.Reset();
            if (movementEnabled)
            {
                // Depth is dropped so that the body stays in its plane.
                _moveAmount.z = 0f;
                if (_moveAmount.x != 0f)
                {
                    // The horizontal pass runs first so that the vertical rays can start from the
                    // x the body will actually reach.
                    HorizontalCollisions(ref _moveAmount);
                }
                if (_moveAmount.y != 0f)
                {
                    VerticalCollisions(ref _moveAmount);
                }
                transform.position += _moveAmount;
                // The origins are refreshed after the move so that Detection measures from the new
                // position.
                UpdateRaycastOrigins();
            }
            Detection();
        }

        private void HorizontalCollisions(ref Vector3 _moveAmount)
        {
            float _directionX = Mathf.Sign(_moveAmount.x);
            // The length includes skinWidth because the origins sit that far inside the box; for
            // example, a move of 0.1 to the right casts 0.115, and a hit at 0.065 clips the move
            // to 0.05.
            float _rayLength = Mathf.Abs(_moveAmount.x) + skinWidth;
            for (int i = 0; i < horizontalRayCount; i++)
            {
                // Rays climb from the bottom corner in steps of horizontalRaySpacing, with i = 0
                // at the feet.
                Vector3 _rayOrigin = (_directionX == -1f ? raycastOrigins.bottomLeft : raycastOrigins.bottomRight) + Vector3.up * (horizontalRaySpacing * i);
                RaycastHit _hit;
                if (Physics.Raycast(_rayOrigin, Vector3.right * _directionX, out _hit, _rayLength, collisionMask))
                {
                    _moveAmount.x = (_hit.distance - skinWidth) * _directionX;
                    // Shortening the ray means later rays only report nearer hits, so the closest
                    // obstacle over all rays wins.
                    _rayLength = _hit.distance;
                    collisions.left = _directionX == -1f;
                    collisions.right = _directionX == 1f;
                    collisions.hitInfo = _hit;
                }
            }
        }

        private void VerticalCollisions(ref Vector3 _moveAmount)
        {
            float _directionY = Mathf.Sign(_moveAmount.y);
            float _rayLength = Mathf.Abs(_moveAmount.y) + skinWidth;
            for (int i = 0; i < verticalRayCount; i++)
            {
                // Each ray is shifted by the already clipped x move, so the vertical rays are cast
                // where the box will be after the horizontal step.
                Vector3 _rayOrigin = (_directionY == -1f ? raycastOrigins.bottomLeft : raycastOrigins.topLeft) + Vector3.right * (verticalRaySpacing * i + _moveAmount.x);
                RaycastHit _hit;
                if (Physics.Raycast(_rayOrigin, Vector3.up * _directionY, out _hit, _rayLength, collisionMask))
                {
                    _moveAmount.y = (_hit.distance - skinWidth) * _directionY;
                    _rayLength = _hit.distance;
                    collisions.below = _directionY == -1f;
                    collisions.above = _directionY == 1f;
                    collisions.hitInfo = _hit;
                }
            }
        }

        private void Detection()
        {
            // Every distance starts at distanceMax so that the Min calls keep the nearest hit over
            // all rays.
            collisions.leftDistance = collisions.rightDistance = collisions.aboveDistance = collisions.belowDistance = distanceMax;
            for (int i = 0; i < horizontalRayCount; i++)
            {
                Vector3 _offset = Vector3.up * (horizontalRaySpacing * i);
                collisions.dLeftDistances[i] = FreeDistance(raycastOrigins.bottomLeft + _offset, Vector3.left);
                collisions.dRightDistances[i] = FreeDistance(raycastOrigins.bottomRight + _offset, Vector3.right);
                collisions.leftDistance = Mathf.Min(collisions.leftDistance, collisions.dLeftDistances[i]);
                collisions.rightDistance = Mathf.Min(collisions.rightDistance, collisions.dRightDistances[i]);
            }
            for (int i = 0; i < verticalRayCount; i++)
            {
                Vector3 _offset = Vector3.right * (verticalRaySpacing * i);
                // The below and above rays share the left corners and step to the right, and each
                // side keeps only its nearest value.
                collisions.belowDistance = Mathf.Min(collisions.belowDistance, FreeDistance(raycastOrigins.bottomLeft + _offset, Vector3.down));
                collisions.aboveDistance = Mathf.Min(collisions.aboveDistance, FreeDistance(raycastOrigins.topLeft + _offset, Vector3.up));
            }
            collisions.dLeft = collisions.leftDistance < detectionLength;
            collisions.dRight = collisions.rightDistance < detectionLength;
            collisions.dAbove = collisions.aboveDistance < detectionLength;
            collisions.dBelow = collisions.belowDistance < detectionLength;
            // Each corner gets one diagonal ray at 45 degrees, which catches obstacles off the
            // corners that no straight ray crosses.
            collisions.dAboveLeft = FreeDistance(raycastOrigins.topLeft, new Vector3(-1f, 1f, 0f).normalized) < detectionLength;
            collisions.dAboveRight = FreeDistance(raycastOrigins.topRight, new Vector3(1f, 1f, 0f).normalized) < detectionLength;
            collisions.dBelowLeft = FreeDistance(raycastOrigins.bottomLeft, new Vector3(-1f, -1f, 0f).normalized) < detectionLength;
            collisions.dBelowRight = FreeDistance(raycastOrigins.bottomRight, new Vector3(1f, -1f, 0f).normalized) < detectionLength;
        }

        // distance from the collider's edge to the nearest collider of the mask along the ray, distanceMax if none
        private float FreeDistance(Vector3 _origin, Vector3 _direction)
        {
            RaycastHit _hit;
            if (Physics.Raycast(_origin, _direction, out _hit, distanceMax, collisionMask))
            {
                // The result is clamped at zero so that a surface within the skin reads as
                // touching rather than as a negative distance.
                return Mathf.Max(_hit.distance - skinWidth, 0f);
            }
            return distanceMax;
        }

        public void UpdateRaycastOrigins()
        {
            Bounds _bounds = boxCollider.bounds;
            // Expanding by a negative amount shrinks the size by that total, which is skinWidth on
            // each side.
            _bounds.Expand(skinWidth * -2f);
            // z is taken from the box centre so that every ray stays in the body's plane.
            raycastOrigins.bottomLeft = new Vector3(_bounds.min.x, _bounds.min.y, _bounds.center.z);
            raycastOrigins.bottomRight = new Vector3(_bounds.max.x, _bounds.min.y, _bounds.center.z);
            raycastOrigins.topLeft = new Vector3(_bounds.min.x, _bounds.max.y, _bounds.center.z);
            raycastOrigins.topRight = new Vector3(_bounds.max.x, _bounds.max.y, _bounds.center.z);
        }

        public void CalculateRaySpacing()
        {
            Bounds _bounds = boxCollider.bounds;
            _bounds.Expand(skinWidth * -2f);
            // Four rays across a side leave three gaps; for example, a box 1.03 tall shrinks to
            // 1.0, which gives a spacing of 1/3.
            horizontalRaySpacing = _bounds.size.y / (horizontalRayCount - 1);
            verticalRaySpacing = _bounds.size.x / (verticalRayCount - 1);
        }
    }
}
