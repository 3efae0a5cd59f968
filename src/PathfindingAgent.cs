/*
 * Debug helper. Pressing Space asks PathRequestManager for a path from this object to target and
 * times the request with a Stopwatch. When the request finishes, it logs success and milliseconds
 * and keeps the path for drawing as gizmo lines.
 */
using UnityEngine;
using Telnoro.PathFinding.Core;
using Debug = UnityEngine.Debug;

public class PathfindingAgent : MonoBehaviour
{
    public Transform target;
    Vector2[] path;
    Color color = Color.white;

    System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();

    void Start()
    {
        // Random hue, full saturation and a value between 0.5 and 1, so each agent's path has a
        // bright, distinct color.
        color = Random.ColorHSV(0, 1, 1, 1, 0.5f, 1);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            // The agent's hash code is passed as the requester id, together with the current
            // positions.
            PathRequestManager.RequestPath(GetHashCode(), transform.position, target.position, 0, OnFinish);
            sw.Reset();
            sw.Start();
        }
    }

    void OnFinish(Vector2[] path, bool success)
    {
        sw.Stop();
        Debug.Log(success + " - " + sw.ElapsedMilliseconds + "ms");
        this.path = path;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = color;
        if (path != null && path.Length > 0)
        {
            // Draws agent, first point, each following point, last point, then target. The ends
            // follow the current transforms.
            Gizmos.DrawLine(transform.position, path[0]);
            for (int i = 1; i < path.Length; ++i)
            {
                Gizmos.DrawLine(path[i - 1], path[i]);
            }
            Gizmos.DrawLine(path[path.Length - 1], target.position);
        }
    }
}
