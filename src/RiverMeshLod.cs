/*
 * Simplifies a mesh by vertex clustering. Each vertex is snapped to a grid of size cell, and the
 * first vertex seen in each grid cell stands in for all the others there. Triangles are remapped
 * to those representatives, and any that collapse are dropped. For example, with cell 2, x=0.9
 * maps to key 0 but x=1.1 maps to key 1, so the two stay separate.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RiverStrike {
// A conservative far-field replacement for dense trees and scatter.
// It removes repeated silhouettes but preserves the overall landcover.
public static class RiverMeshLod
{
    public static Mesh Simplify(Mesh source,float cell)
    {
        var index=new Dictionary<Vector3Int,int>();var vertices=new List<Vector3>();var triangles=new List<int>();
        var sourceVertices=source.vertices;var map=new int[sourceVertices.Length];
        for(int i=0;i<sourceVertices.Length;i++)
        {
            // Cell must be positive. A larger cell merges more vertices.
            var key=Vector3Int.RoundToInt(sourceVertices[i]/cell);
            if(!index.TryGetValue(key,out int found)){found=vertices.Count;index.Add(key,found);vertices.Add(sourceVertices[i]);}
            map[i]=found;
        }
        int[] original=source.triangles;
        for(int t=0;t<original.Length;t+=3)
        {
            int a=map[original[t]],b=map[original[t+1]],c=map[original[t+2]];
            // Triangles with two corners in the same cell collapse and are discarded.
            if(a!=b&&a!=c&&b!=c){triangles.Add(a);triangles.Add(b);triangles.Add(c);}
        }
        // 32-bit indices allow more than 65535 vertices. Only positions carry over, and normals
        // are recalculated from the merged shape.
        var result=new Mesh{name="Distant foliage",indexFormat=UnityEngine.Rendering.IndexFormat.UInt32};
        result.SetVertices(vertices);result.SetTriangles(triangles,0);result.RecalculateNormals();result.RecalculateBounds();
        return result;
    }
}
}
