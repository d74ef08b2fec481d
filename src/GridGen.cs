using System.Collections.Generic;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

public class GridGen : MonoBehaviour
{
    [HeaderAttribute("Grid Variables")]
    [SerializeField] int gridSize; // size of overall grid (should be odd so grid has a center)
    [SerializeField] float cellSize;
    [SerializeField] GameObject dot;
    [SerializeField] Material M_light; // material of marker on bg
    [SerializeField] Material M_Dark; // material of the background
    [SerializeField] GameObject piece; // Node spheres
    [SerializeField] Material pieceM_light; // dark coloured network node spheres (ready)
    [SerializeField] Material pieceM_Dark; // node spheres to be made ready
    [HideInInspector] public List<GridNode> gridList = new();

    void Start() {
        GenerateGrid();
    }

    void GenerateGrid() {
        // gridSize / 2 is integer division, so the floor changes nothing. A gridSize of 9 gives
        // half 4 and x, z from -4 to 4.
        int half = Mathf.FloorToInt(gridSize / 2); // number of pieces from the center in each side ( -x, -z / +x, +z)
        // half / 2 is also integer division before widening to float. A half of 4 or 5 both give
        // 2.
        float smallHalf = half / 2; // small half of the halves

        for (int x = -half; x <= half; x++) {
            for (int z = -half; z <= half; z++) {
                // Instantiating the bg plane
                GameObject gridCell = Instantiate(dot, new Vector3(x * cellSize, 0, z * cellSize), Quaternion.identity, transform);
                // Dark cells are the four corners (|x*z| equals half² only there), the inner
                // square, and every cell that also receives a piece below. With half 4 and
                // smallHalf 2, the corners sit at (±4, ±4).
                if ((Mathf.Abs(x * z) == half * half) || (x == 0 && z == 0) || (Mathf.Abs(x) < smallHalf && Mathf.Abs(z) < smallHalf) || (Mathf.Abs(x) == smallHalf && z == 0) || (Mathf.Abs(z) == smallHalf && x == 0) || (Mathf.Abs(x) == half && Mathf.Abs(z) <= smallHalf) || (Mathf.Abs(z) == half && Mathf.Abs(x) <= smallHalf) || (Mathf.Abs(x) == 0 && Mathf.Abs(z) <= smallHalf) || (Mathf.Abs(z) == 0 && Mathf.Abs(x) <= smallHalf) || (Mathf.Abs(x) == half - 1 && z == 0) || ((Mathf.Abs(z)) == half - 1 && x == 0)) { // creating the interleacing pair
                    gridCell.GetComponent<MeshRenderer>().material = M_Dark;
                }
                else {
                    gridCell.GetComponent<MeshRenderer>().material = M_light;
                }

                // Instantiating the piece at the center
                if (Mathf.Abs(x) == half && Mathf.Abs(z) <= smallHalf || Mathf.Abs(z) == half && Mathf.Abs(x) <= smallHalf || Mathf.Abs(x) == 0 && Mathf.Abs(z) <= smallHalf || Mathf.Abs(z) == 0 && Mathf.Abs(x) <= smallHalf || Mathf.Abs(x) == half - 1 && z == 0 || (Mathf.Abs(z)) == half - 1 && x == 0) {
                    if (x == z && x == 0) {
                        GameObject centrePiece = Instantiate(piece, gridCell.transform);
                        // The centre piece takes the background's light material, not a piece
                        // material.
                        centrePiece.GetComponent<MeshRenderer>().material = M_light;
                    }
                    else {
                        GameObject spawnedPiece = Instantiate(piece, gridCell.transform);
                        // assigning the material dynamically
                        if (spawnedPiece!=null) {
                            // Pieces on the central cross get pieceM_Dark. Edge and inner-axis
                            // pieces get pieceM_light.
                            if (Mathf.Abs(x) == 0 && (Mathf.Abs(z)) <= smallHalf || (Mathf.Abs(z)) == 0 && Mathf.Abs(x) <= smallHalf) {
                                spawnedPiece.GetComponent<MeshRenderer>().material = pieceM_Dark;
                            }
                            else {
                                spawnedPiece.GetComponent<MeshRenderer>().material = pieceM_light;
                            }
                        }
                    }
                }
            }
        }
    }
}
