/*
 * Builds a triangle mesh from the loss-surface vertices held by DataHandler, and traces a descent
 * path over it as a chain of child points joined by red lines. GenerateSurface reads LossVertices
 * as a square grid stored row by row, then swaps the new mesh into the MeshFilter. UpdateGradient
 * adds one point per call and links it to the point from the previous call through previousPoint.
 * CleanupPoints destroys every child and clears previousPoint, so the next point starts a new
 * path. DeleteSurface also removes the renderer, the filter and the mesh.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GradDescViz : MonoBehaviour
{
    public DataHandler data;
    public GameObject pointPrefab;
    public LineRenderer ConnectionPrefab;
    public Material SurfaceMat;
    private MeshRenderer meshRenderer;
    private MeshFilter meshFilter;
    private Transform[][] points;
    private GameObject previousPoint = null;

    /// <summary>
    /// Does all its work in the first step once started, because it only yields through yield
    /// break. Nothing happens when LossVertices is null.
    /// </summary>
    public IEnumerator GenerateSurface()
    {
        if (data.LossVertices != null)
        {
            // Ensure the GameObject has a MeshFilter and MeshRenderer
            meshFilter = GetComponent<MeshFilter>();
            if (meshFilter == null)
            {
                meshFilter = gameObject.AddComponent<MeshFilter>();
            }

            meshRenderer = GetComponent<MeshRenderer>();
            if (meshRenderer == null)
            {
                meshRenderer = gameObject.AddComponent<MeshRenderer>();
            }

            meshRenderer.sharedMaterial = SurfaceMat;

            Mesh mesh = new Mesh();
            mesh.name = "Gradient Surface";

            // Assign vertices
            mesh.vertices = data.LossVertices;

            // Calculate grid size
            int gridSize = (int)Mathf.Sqrt(data.LossVertices.Length);
            // gridSize is the truncated square root. For example, 100 vertices give 10 and pass,
            // while 99 give 9. Since 81 differs from 99, the coroutine stops and the new mesh is
            // never attached to the filter.
            if (gridSize * gridSize != data.LossVertices.Length)
            {
                Debug.LogError("Vertices count is not a perfect square. Ensure vertices form a square grid.");
                yield break;
            }


            // Generate triangles (each quad becomes two triangles)
            List<int> triangles = new List<int>();
            for (int x = 0; x < gridSize - 1; x++)
            {
                for (int y = 0; y < gridSize - 1; y++)
                {
                    // Vertex (x, y) sits at index x*gridSize + y. A 3x3 grid therefore has 2x2
                    // quads and 24 indices, and at x=1, y=0 the quad uses vertices 3, 4, 6 and 7.
                    int topLeft = x * gridSize + y;
                    int topRight = topLeft + 1;
                    int bottomLeft = (x + 1) * gridSize + y;
                    int bottomRight = bottomLeft + 1;

                    // First triangle (top-left, top-right, bottom-left)
                    triangles.Add(topLeft);
                    triangles.Add(topRight);
                    triangles.Add(bottomLeft);

                    // Second triangle (top-right, bottom-right, bottom-left)
                    triangles.Add(topRight);
                    triangles.Add(bottomRight);
                    triangles.Add(bottomLeft);
                }
            }

            mesh.triangles = triangles.ToArray();

            // Assign UVs (2D planar mapping for texturing)
            Vector2[] uvs = new Vector2[data.LossVertices.Length];
            for (int i = 0; i < data.LossVertices.Length; i++)
            {
                // UVs reuse each vertex's x and z unscaled, so texture coordinates follow the
                // surface's own range rather than being normalised.
                uvs[i] = new Vector2(data.LossVertices[i].x, data.LossVertices[i].z);
            }
            mesh.uv = uvs;

            // Recalculate normals and bounds
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            // Apply the generated mesh to the MeshFilter, destroying the one it replaces
            Destroy(meshFilter.sharedMesh);
            meshFilter.mesh = mesh;
        }

        yield break;
    }

    public void UpdateGradient(float[] xz, float y)
    {
        // xz[0] and xz[1] become the horizontal coordinates and y the height, placed in this
        // object's local space.
        Vector3 position = new Vector3(xz[0], y, xz[1]);
        GameObject point = Instantiate(pointPrefab, transform);
        point.transform.localPosition = position;
        if (previousPoint != null)
        {
            LineRenderer connection = Instantiate(ConnectionPrefab, transform);
            // Both ends are given as world positions, read after the new point's localPosition has
            // been set.
            connection.SetPosition(0, point.transform.position);
            connection.SetPosition(1, previousPoint.transform.position);
            connection.material.color = Color.red;

        }

        // The next call draws a segment back to this point. The first call after CleanupPoints has
        // no previous point and draws none.
        previousPoint = point;
    }

    public void CleanupPoints()
    {
        // Destroy waits until the end of the frame, so destroying children while iterating over
        // them does not disturb the loop.
        foreach (Transform t in gameObject.transform)
        {

            Destroy(t.gameObject);

        }

        previousPoint = null;
    }
    public void DeleteSurface()
    {
        Destroy(gameObject.GetComponent<MeshRenderer>());
        // The MeshFilter is still readable here because its Destroy on the following line also
        // waits until the frame ends.
        Destroy(gameObject.GetComponent<MeshFilter>().sharedMesh);
        Destroy(gameObject.GetComponent<MeshFilter>());
        foreach (Transform t in gameObject.transform)
        {

            Destroy(t.gameObject);

        }

    }

}
