/*
 * Places a GameObject at a fixed random point inside one triangle of a vertex grid and keeps it
 * there as the grid moves. The constructor picks the weights and the triangle. Update blends the
 * three vertex positions and can tilt the object along the grid's slope. Destroy removes the
 * object.
 */
using UnityEngine;

// ReSharper disable CompareOfFloatsByEqualityOperator
public class ChildSlime
{
    private GameObject go;
    public readonly int v;
    float rPart1;
    float rPart2;
    float rPart3;
    float zdelta;
    float zrotation;
    int p2IndexDelta;
    int p3IndexDelta;

    bool allow3dRotation;

    public ChildSlime(GameObject go, int vertex, int xmax,float scale, bool allow3dRotation)
    {
        this.go = go;
        go.transform.localScale *= Random.Range(0.8f, 1f) * scale;
        this.v = vertex;
        //Calc the bary center coordinates
        float r1 = Random.Range(0f, 1.0f);
        float r2 = Random.Range(0f, 1.0f);
        // The square root spreads points evenly over the triangle instead of bunching them at
        // vertex v; the three weights always sum to 1, e.g. r1=0.25, r2=0.5 gives 0.5, 0.25, 0.25.
        float rs = Mathf.Sqrt(r1);
        rPart1 = 1.0f - rs;
        rPart2 = (1 - r2) * rs;
        rPart3 = r2 * rs;

        // hacky, since the weighting inside quad undefined
        int relative = Random.Range(0, 2);
        // Both choices use vertex v+xmax+1, so verts must hold that index; the other corner is
        // v+xmax or v+1.
        if (relative == 0)
        {
            p2IndexDelta = xmax;
            p3IndexDelta = xmax + 1;
        }
        else
        {
            p2IndexDelta = 1;
            p3IndexDelta = xmax + 1;
        }

        zdelta = -Random.Range(0.0f, 0.05f);


        zrotation = Random.Range(0.0f, 360.0f);
        this.allow3dRotation = allow3dRotation;
        go.transform.localEulerAngles = new Vector3(0, 0, zrotation);
    }

    public void Update(Vector3[] verts)
    {
        int p2 = v + p2IndexDelta;
        int p3 = v + p3IndexDelta;
        float xpos = rPart1 * verts[v].x + rPart2 * verts[p2].x + rPart3 * verts[p3].x;
        float ypos = rPart1 * verts[v].y + rPart2 * verts[p2].y + rPart3 * verts[p3].y;
        float zpos = rPart1 * verts[v].z + rPart2 * verts[p2].z + rPart3 * verts[p3].z + zdelta-0.2f;
        go.transform.position = new Vector3(xpos, ypos, zpos);

        if (!allow3dRotation)
            return;
        
        //Calculate rotations in a very simple manner. Take delta z in x & y axis directions
        float xrotation = (verts[p2].z - verts[v].z) * 200f;
        float yrotation = (verts[p3].z - verts[v].z) * 200f;

        //Clamp them
        xrotation = Mathf.Clamp(xrotation, -20f, 20f);
        yrotation = Mathf.Clamp(yrotation, -20f, 20f);
        go.transform.localEulerAngles = new Vector3(xrotation, yrotation, zrotation);
    }

    public void Destroy()
    {
        Object.Destroy(go);
        this.go = null;
    }
}
