// Stand-in for iTween (global namespace): Hash, and MoveTo, which adds an iTween component that moves the
// object in Update along a Catmull-Rom curve through "path" (or straight to "position") over "time" seconds,
// eased ("easeOutQuad", the default, or "linear"), facing along the path with "orienttopath", then removes itself.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public string tweenName;
    public Vector3[] points;
    public float time = 1f;
    public string easeType = "easeOutQuad";
    public bool orientToPath;
    public float elapsed;
    bool done;

    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
        return table;
    }

    // A new MoveTo on the object replaces the one it is running.
    public static void MoveTo(GameObject target, Hashtable args)
    {
        Vector3 start = target.transform.position;
        Vector3[] nodes;
        if (args["path"] is Vector3[] path && path.Length > 0)
        {
            bool moveToPath = !(args["movetopath"] is bool b) || b;
            if (moveToPath && path[0] != start)
            {
                nodes = new Vector3[path.Length + 1];
                nodes[0] = start;
                Array.Copy(path, 0, nodes, 1, path.Length);
            }
            else nodes = (Vector3[])path.Clone();
        }
        else
        {
            object to = args["position"];
            Vector3 end = to is Transform t ? t.position : to is Vector3 v ? v : start;
            nodes = new[] { start, end };
        }
        foreach (iTween old in target.GetComponents<iTween>()) { old.done = true; Destroy(old); }
        var tween = target.AddComponent<iTween>();
        tween.tweenName = args["name"] as string;
        tween.points = nodes;
        if (args["time"] != null) tween.time = Convert.ToSingle(args["time"]);
        if (args["easetype"] != null) tween.easeType = args["easetype"].ToString();
        tween.orientToPath = args["orienttopath"] is bool orient && orient;
    }

    void Update()
    {
        if (done) return;
        elapsed += Time.deltaTime;
        float t = time > 0f ? Mathf.Clamp01(elapsed / time) : 1f;
        float eased = easeType == "linear" ? t : 1f - (1f - t) * (1f - t);
        Vector3 position = PointOnPath(eased);
        if (orientToPath)
        {
            Vector3 ahead = PointOnPath(Mathf.Min(1f, eased + 0.01f)) - position;
            if (ahead.sqrMagnitude < 1e-10f) ahead = position - PointOnPath(Mathf.Max(0f, eased - 0.01f));
            if (ahead.sqrMagnitude > 1e-10f) transform.rotation = Quaternion.LookRotation(ahead);
        }
        transform.position = position;
        if (t >= 1f)
        {
            done = true;
            Destroy(this);
        }
    }

    // Catmull-Rom through the points, with mirrored end points, the sections shared equally over u in [0,1].
    Vector3 PointOnPath(float u)
    {
        if (points.Length == 1) return points[0];
        if (points.Length == 2) return Vector3.Lerp(points[0], points[1], u);
        int sections = points.Length - 1;
        int i = Math.Min((int)Math.Floor(u * sections), sections - 1);
        float s = u * sections - i;
        Vector3 a = i > 0 ? points[i - 1] : points[0] - (points[1] - points[0]);
        Vector3 b = points[i];
        Vector3 c = points[i + 1];
        Vector3 d = i + 2 < points.Length ? points[i + 2] : c + (c - b);
        return 0.5f * ((-a + 3f * b - 3f * c + d) * (s * s * s) + (2f * a - 5f * b + 4f * c - d) * (s * s) + (-a + c) * s + 2f * b);
    }
}
