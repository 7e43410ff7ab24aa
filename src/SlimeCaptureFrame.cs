/*
 * Holds a texture together with a list of finger positions.
 */
using System.Collections.Generic;
using UnityEngine;

public class SlimeCaptureFrame
{
    public Texture2D tx;
    public List<Vector3> fingers;
}
