/*
 * Component that holds a public position and a float value.
 */
using UnityEngine;

public class GridNode : MonoBehaviour
{
    public Vector3 position;
    public float value;
}
