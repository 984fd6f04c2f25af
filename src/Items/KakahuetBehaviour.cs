/*
 * Makes a physics prop that its owner throws on use. ItemActivate drops it at a point found by two
 * raycasts, and FallWithCurve replaces the base fall with curves built in Awake, so short throws
 * bounce and long ones land without a bounce.
 */
using UnityEngine;

namespace LCGarriDor.Items
{
    public class KakahuetBehaviour : PhysicsProp
    {
        private AnimationCurve fallCurve;
        private AnimationCurve verticalFallCurveNoBounce;
        private AnimationCurve verticalFallCurve;

        public void Awake()
        {
            // Keyframes are (time, value, in tangent, out tangent, in weight, out weight). In
            // verticalFallCurve, the -2 out tangents after value 1 dip the curve below 1 between
            // keys, lifting the item off the floor briefly before it settles.
            fallCurve = new AnimationCurve(new Keyframe(0f, 0f, 2f, 2f, 0f, 0.5f), new Keyframe(1f, 1f, 0f, 0f, 0.5f, 0f));
            verticalFallCurveNoBounce = new AnimationCurve(new Keyframe(0f, 0f, 2f, 2f, 0.0f, 0.3f), new Keyframe(0.5f, 1f, 2f, 0f, 0.2f, 1f), new Keyframe(1f, 1f));
            verticalFallCurve = new AnimationCurve(new Keyframe(0f, 0f, 2f, 2f, 0f, 0.3f), new Keyframe(0.5f, 1f, 2f, -2f, 0.3f, 0.3f), new Keyframe(0.75f, 1f, 2f, -2f, 0.1f, 0.1f), new Keyframe(1f, 1f, 2f, 0f, 0.05f, 0f));
        }

        public override void ItemActivate(bool used, bool buttonDown = true)
        {
            base.ItemActivate(used, buttonDown);
            if (!IsOwner)
                return;
            
            playerHeldBy.DiscardHeldObject(true, null, GetThrowDestination(), true);
        }

        public override void FallWithCurve()
        {
            // Progress is scaled by throw length: fallTime grows by 12·dt/distance, so a 6-unit
            // throw at dt 0.02 gains 0.04 per frame and lands in about 25 frames. Throws over 5
            // units use the no-bounce vertical curve.
            var magnitude = (startFallingPosition - targetFloorPosition).magnitude;
            
            transform.rotation = Quaternion.Lerp(transform.rotation,
                Quaternion.Euler(itemProperties.restingRotation.x, transform.eulerAngles.y, itemProperties.restingRotation.z),
                14f * Time.deltaTime / magnitude);
            transform.localPosition = Vector3.Lerp(startFallingPosition, targetFloorPosition, fallCurve.Evaluate(fallTime));
            transform.localPosition = Vector3.Lerp(new Vector3(transform.localPosition.x, startFallingPosition.y, transform.localPosition.z),
                new Vector3(transform.localPosition.x, targetFloorPosition.y, transform.localPosition.z),
                magnitude > 5 ? verticalFallCurveNoBounce.Evaluate(fallTime) : verticalFallCurve.Evaluate(fallTime));
            
            fallTime += Mathf.Abs(Time.deltaTime * 12f / magnitude);
        }
        
        private Vector3 GetThrowDestination()
        {
            var ray = new Ray(playerHeldBy.gameplayCamera.transform.position, playerHeldBy.gameplayCamera.transform.forward);
            // Casts up to 12 units along the view and stops 0.05 short of a hit, or uses the point
            // 10 units out if nothing is hit. It then casts down up to 30 units and lands 0.05
            // above the floor, or 30 units below if nothing is hit.
            var position = Physics.Raycast(ray, out var hitInfo, 12f, 268437761, QueryTriggerInteraction.Ignore)
                ? ray.GetPoint(hitInfo.distance - 0.05f)
                : ray.GetPoint(10f);
            
            ray = new Ray(position, Vector3.down);
            return Physics.Raycast(ray, out hitInfo, 30f, 268437761, QueryTriggerInteraction.Ignore)
                ? hitInfo.point + Vector3.up * 0.05f
                : ray.GetPoint(30f);
        }
    }
}
