// Stand-in for Curvy's controllers (FluffyUnderware.Curvy.Controllers): moves its object along a spline at Speed units a second.
using UnityEngine;

namespace FluffyUnderware.Curvy.Controllers
{
    public class CurvyController : MonoBehaviour
    {
        [SerializeField] private float speed;
        [SerializeField] private float relativePosition;

        public float Speed
        {
            get { return speed; }
            set { speed = value; }
        }

        public virtual float Length => 0f;

        public float RelativePosition
        {
            get { return relativePosition; }
            // The position is always clamped to the spline's ends, so the object stops there;
            // Curvy's controllers can also loop or ping-pong.
            set { relativePosition = Mathf.Clamp01(value); }
        }

        public float AbsolutePosition
        {
            get { return relativePosition * Length; }
            set { RelativePosition = Length > 0f ? value / Length : 0f; }
        }
    }

    public class SplineController : CurvyController
    {
        [SerializeField] private CurvySpline spline;

        public CurvySpline Spline
        {
            get { return spline; }
            set { spline = value; }
        }

        public override float Length => spline != null ? spline.Length : 0f;

        private void Update()
        {
            if (spline == null)
            {
                return;
            }
            AbsolutePosition += Speed * Time.deltaTime;
            transform.position = spline.Interpolate(RelativePosition, Space.World);
            Vector3 forward = spline.GetTangent(RelativePosition, Space.World);
            if (forward != Vector3.zero)
            {
                transform.rotation = Quaternion.LookRotation(forward, spline.GetOrientationUpFast(RelativePosition, Space.World));
            }
        }
    }
}
