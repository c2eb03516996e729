// Stands in for the Unity engine: NavMeshAgent, NavMesh and NavMeshHit. The whole plane is walkable: an agent with a
// destination walks straight toward it at its speed, each frame.
using System;

namespace UnityEngine
{
    public class NavMeshAgent : Behaviour, IFrameUpdate
    {
        [NonSerialized]
        Vector3 target;
        [NonSerialized]
        bool hasPath;

        public float speed { get; set; } = 3.5f;

        public Vector3 velocity { get; set; }

        public Vector3 destination
        {
            get { return hasPath ? target : transform.position; }
            set { SetDestination(value); }
        }

        public bool SetDestination(Vector3 target)
        {
            this.target = target;
            hasPath = true;
            return true;
        }

        void IFrameUpdate.FrameUpdate()
        {
            if (!hasPath || !isActiveAndEnabled)
            {
                velocity = Vector3.zero;
                return;
            }
            Vector3 from = transform.position;
            // Moves at full speed from the first frame and stops exactly on the target, while
            // Unity's agent speeds up by its acceleration and halts at stoppingDistance.
            Vector3 to = Vector3.MoveTowards(from, target, speed * Time.deltaTime);
            transform.position = to;
            velocity = Time.deltaTime > 0f ? (to - from) / Time.deltaTime : Vector3.zero;
            if (to == target)
            {
                hasPath = false;
                velocity = Vector3.zero;
            }
        }
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }

        public bool hit { get; set; }
    }

    public sealed class NavMesh
    {
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            // Always reports a hit at the source point itself; maxDistance and areaMask are
            // ignored, while Unity returns false when no NavMesh lies within maxDistance.
            hit = new NavMeshHit { position = sourcePosition, hit = true };
            return true;
        }

        public static int GetAreaFromName(string areaName)
        {
            return areaName == "Walkable" ? 0 : areaName == "Not Walkable" ? 1 : areaName == "Jump" ? 2 : -1;
        }
    }
}
