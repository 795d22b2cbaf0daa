using UnityEngine;
using System.Collections.Generic;

public class HomeClowdManager : LocalMono
{
    public LocalSinglePolygon[] LoopGroup1;
    public LocalSinglePolygon[] LoopGroup2;
    public float Speed1;
    public float Speed2;

    List<LocalSinglePolygon> group1;
    List<LocalSinglePolygon> group2;

    protected override void OnStart()
    {
        base.OnStart();

        group1 = new List<LocalSinglePolygon>(LoopGroup1);
        group2 = new List<LocalSinglePolygon>(LoopGroup2);

        group1.Sort((a, b) => (int)Mathf.Sign(a.transform.position.x - b.transform.position.x));
        group2.Sort((a, b) => (int)Mathf.Sign(a.transform.position.x - b.transform.position.x));

        if (Speed1 < 0)
        {
            group1.Reverse();
        }
        if (Speed2 < 0)
        {
            group2.Reverse();
        }
    }

    protected override void OnPlayerUpdate()
    {
        base.OnPlayerUpdate();

        group1.ForEach(a => a.transform.Translate(Speed1, 0, 0));
        group2.ForEach(a => a.transform.Translate(Speed2, 0, 0));

        if (Mathf.Abs(group1[0].transform.position.x) < 320)
        {
            var last = group1[group1.Count - 1];
            var height = last.transform.position.y;
            var position = group1[0].transform.position - (new Vector3(group1[0].PolygonWidth / 2, 0, 0) + new Vector3(last.PolygonWidth / 2, 0, 0)) * Mathf.Sign(Speed1);
            position.y = height;
            last.transform.position = position;
            group1.RemoveAt(group1.Count - 1);
            group1.Insert(0, last);
        }
        if (Mathf.Abs(group2[0].transform.position.x) < 320)
        {
            var last = group2[group2.Count - 1];
            var height = last.transform.position.y;
            var position = group2[0].transform.position - (new Vector3(group2[0].PolygonWidth / 2, 0, 0) + new Vector3(last.PolygonWidth / 2, 0, 0)) * Mathf.Sign(Speed2);
            position.y = height;
            last.transform.position = position;
            group2.RemoveAt(group2.Count - 1);
            group2.Insert(0, last);
        }
    }
}
