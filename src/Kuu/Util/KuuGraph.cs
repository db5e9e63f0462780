// A rail graph: the child transforms are its points, in order; a rider moves along it.
using System.Collections.Generic;
using UnityEngine;

public class KuuGraph : CacheBehaviour
{
    internal List<Transform> GetPoints() => KuuTrans.Children(transform);
}

public class KuuGraphRider
{
    readonly List<Transform> mPoints;
    int mIdx;
    Vector3 mPos;

    KuuGraphRider(List<Transform> points, int start_idx, Vector3 fallback)
    {
        mPoints = points;
        mIdx = Mathf.Clamp(start_idx, 0, Mathf.Max(0, points.Count - 1));
        mPos = points.Count > 0 ? points[mIdx].position : fallback;
    }

    public static KuuGraphRider GenRailRider(KuuGraph graph, int start_idx) => new KuuGraphRider(graph.GetPoints(), start_idx, graph.transform.position);

    public Vector3 GetCurrentPos() => mPos;
    public int GetEndIdx() => mPoints.Count - 1;
    public Vector3 GetIdxPos(int idx) => mPoints[Mathf.Clamp(idx, 0, mPoints.Count - 1)].position;

    // Moves `move` further along the rail; is_end once the last point is reached.
    public Vector3 CalcNextPos(float move, out bool is_end)
    {
        while (move > 0f && mIdx < GetEndIdx())
        {
            var next = mPoints[mIdx + 1].position;
            var diff = next - mPos;
            float dis = diff.magnitude;
            if (dis > move)
            {
                mPos += diff * (move / dis);
                break;
            }
            mPos = next;
            mIdx++;
            move -= dis;
        }
        is_end = mIdx >= GetEndIdx();
        return mPos;
    }
}
