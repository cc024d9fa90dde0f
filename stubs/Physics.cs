// Stand-in for Unity's physics, camera and input: rigidbodies moved by their velocity, raycasts
// against unrotated box colliders, an orthographic camera looking straight down, and touches
// and a screen size that the host sets.

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public bool isKinematic;
        public Vector3 velocity;

        public void MovePosition(Vector3 position)
        {
            // Moves the transform at once, where Unity applies the move at the next physics step.
            transform.position = position;
        }
    }

    public class Collider : Component
    {
    }

    public class BoxCollider : Collider
    {
        // The unit cube scaled by localScale around the position: the distance along the ray to
        // where it enters, or -1 when it misses.
        internal float Enter(Ray ray)
        {
            // Only position and localScale count; rotation and parents are ignored. A ray starting
            // inside a box hits it at distance 0, where Unity's raycast skips that box.
            float enter = 0;
            float exit = float.MaxValue;
            for (int axis = 0; axis < 3; axis++)
            {
                float min = transform.position[axis] - transform.localScale[axis] / 2;
                float max = transform.position[axis] + transform.localScale[axis] / 2;
                float origin = ray.origin[axis];
                float direction = ray.direction[axis];
                if (direction == 0)
                {
                    if (origin < min || origin > max)
                    {
                        return -1;
                    }
                }
                else
                {
                    float t1 = (min - origin) / direction;
                    float t2 = (max - origin) / direction;
                    enter = System.Math.Max(enter, System.Math.Min(t1, t2));
                    exit = System.Math.Min(exit, System.Math.Max(t1, t2));
                }
            }
            return enter <= exit ? enter : -1;
        }
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;
    }

    public struct RaycastHit
    {
        public Collider collider;
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask)
        {
            return mask.value;
        }

        public static implicit operator LayerMask(int value)
        {
            return new LayerMask { value = value };
        }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            float nearest = maxDistance;
            foreach (BoxCollider box in Engine.All<BoxCollider>())
            {
                float distance = box.Enter(ray);
                if ((layerMask & (1 << box.gameObject.layer)) != 0 && distance >= 0 && distance <= nearest)
                {
                    nearest = distance;
                    hitInfo.collider = box;
                }
            }
            return hitInfo.collider != null;
        }
    }

    public class Camera : Component
    {
        public float orthographicSize;

        public static Camera main
        {
            get
            {
                foreach (Camera camera in Engine.All<Camera>())
                {
                    return camera;
                }
                return null;
            }
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float unit = 2 * orthographicSize / Screen.height;
            Ray ray = new Ray();
            // Rotation and perspective are ignored: each ray points straight down from the
            // camera's height, where Unity follows the camera's own orientation and projection.
            ray.origin = transform.position + new Vector3((position.x - Screen.width / 2f) * unit, 0, (position.y - Screen.height / 2f) * unit);
            ray.direction = Vector3.down;
            return ray;
        }
    }

    public enum TouchPhase
    {
        Began,
        Stationary
    }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        public static Touch[] touches = new Touch[0];

        public static int touchCount
        {
            get { return touches.Length; }
        }
    }

    public static class Screen
    {
        public static int width;
        public static int height;
    }
}
