/*
 * Builds a tree of tic-tac-toe boards from a text resource. Each line becomes a TTT_Row, is filed
 * in BatchesOfConfig by its piece count, and is matched against boards with one piece fewer; for
 * each match DisplayConfig spawns a TTT_Box under the parent's box, found by name. Parents are
 * searched only among lines already read, so a board must come after the boards it grows from,
 * which the batch-by-batch order of WriteIntoFile gives.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class TTT_Row
{
    public List<float> fillValues = new List<float>();
    public string name = "";

    public string tag;

    /// <summary>
    /// Every field but the last is a cell value and the last is the tag: "3,-1,0,0,0,0,0,0,0,win"
    /// gives nine values, name "3-10000000" and tag "win".
    /// </summary>
    public TTT_Row(string rowString)
    {
        List<string> rowValues = rowString.Split(',').ToList();

        for(int i=0; i<rowValues.Count-1; i++)
        {
            fillValues.Add(float.Parse(rowValues[i]));
            name += rowValues[i];
        }

        tag = rowValues[rowValues.Count-1];       
    }
}
public class TTT_Visualisation : MonoBehaviour
{
    List<List<TTT_Row>> BatchesOfConfig = new List<List<TTT_Row>>();

    Vector3 cursorPos;
    int counter;

    [SerializeField] private Transform PanelCanvas;
    [SerializeField] private GameObject GridObj;
    [SerializeField] private GameObject tempBoard;

    void Start()
    {
        ReadFromFile();
        cursorPos = new Vector3(0, 0, BatchesOfConfig.Count);
    }

    void Update()
    {
        
    }

    void DisplayBatch()
    {
        for(int i=0; i<1; i++)
        {
            List<TTT_Row> batch = BatchesOfConfig[i];

            GameObject Batchn = new GameObject("Batch " + i);
            Batchn.transform.parent = PanelCanvas;

            for (int j = 0; j < batch.Count; j++)
            {
                TTT_Row row = batch[j];

                GameObject Gridn = Instantiate(GridObj, cursorPos, Quaternion.Euler(90, 0, 0), Batchn.transform);
                Gridn.GetComponent<TTT_Box>().FillGrid(row);

                cursorPos += new Vector3(1, 0, 0);
            }

            cursorPos = new Vector3(0, 0, cursorPos.z - 2);
        }
    }

    /// <summary>
    /// ZeroCount 9 is the empty board, which gets a synthetic empty parent; any other board is
    /// compared with every board in batch 9-ZeroCount-1, which has one piece fewer.
    /// </summary>
    void SortConfig(TTT_Row Row, int ZeroCount)
    {
        int xCount = 0;
        int oCount = 0;
        foreach(float i in Row.fillValues)
        {
            if (i == 3) xCount++;
            if (i == -1) oCount++;

        }

        if (ZeroCount != 9)
        {
            for(int i=0; i<BatchesOfConfig[9-ZeroCount-1].Count; i++)
            {
                if (BatchesOfConfig[9-ZeroCount-1].Count != 0)
                {
                    TTT_Row ParentRow = BatchesOfConfig[9-ZeroCount-1][i];
                    
                    int count_sixes = 0;
                    int count_negTwo = 0;
                    int count_three = 0;
                    int count_negOne = 0;

                    for (int k=0; k<9; k++)
                    {
                        // Cell sums show how the two boards differ: 3 is X on one side and empty
                        // on the other, 6 is X on both, -1 is O against empty, and -2 is O on
                        // both.
                        float cellSum = Row.fillValues[k] + ParentRow.fillValues[k];
                        
                        if (cellSum == 6) count_sixes++;
                        if (cellSum == 3) count_three++;
                        if (cellSum == -2) count_negTwo++;
                        if (cellSum == -1) count_negOne++;
                    }

                    // Even ZeroCount needs exactly one X-against-empty cell and every O of this
                    // board also in the parent; odd swaps X and O. E.g. one X on the empty parent:
                    // one sum of 3, oCount 0, no -2 sums, so it matches. A board matching several
                    // parents gets one box per parent.
                    if ((ZeroCount % 2 == 0 && count_three == 1 && count_negTwo == oCount) ||
                        (ZeroCount % 2 != 0 && count_negOne == 1 && count_sixes == xCount))
                        DisplayConfig(Row, ParentRow, ZeroCount);
                }
            }
        }
        else
        {
            // This parent's name is "000000000", and the lookup runs before the new box exists, so
            // the first empty board lands on the canvas root.
            DisplayConfig(Row, new TTT_Row("0,0,0,0,0,0,0,0,0,Dont Know"), ZeroCount);
        }
    }

    void DisplayConfig(TTT_Row targetConfig, TTT_Row ParentConfig, int zCount)
    {
        // Boxes are named by their concatenated cell string below, so a parent is found only if it
        // was displayed earlier.
        GameObject Foundn = GameObject.Find(ParentConfig.name);

        GameObject Gridn = Instantiate(GridObj, Vector3.zero, Quaternion.Euler(90,0,0));
        Gridn.name = targetConfig.name;
        
        if (Foundn != null)
        {
            if (Foundn.GetComponent<TTT_Box>().haschildren)
            {
                // Later siblings sit 1 along x and 0.2 below the parent's last child, which is the
                // previous sibling since the new box is not attached yet.
                RectTransform childrenBoxes = Gridn.GetComponent<RectTransform>();
                childrenBoxes.position = Foundn.transform.GetChild(Foundn.transform.childCount - 1).GetComponent<RectTransform>().position + new Vector3(1, -0.2f, 0);
            }
            else
            {
                Foundn.GetComponent<TTT_Box>().haschildren = true;

                // The first child goes 1 down and 1 back from its parent; Gridn was spawned at the
                // origin, so += sets it outright.
                RectTransform childrenBoxes = Gridn.GetComponent<RectTransform>();
                childrenBoxes.position += Foundn.GetComponent<RectTransform>().position + new Vector3(0, -1, -1);
            }

            Gridn.transform.SetParent(Foundn.transform);
        }
        else
        { 
            Gridn.transform.SetParent(PanelCanvas.transform);

            RectTransform oneBox = Gridn.GetComponent<RectTransform>();
            oneBox.position = new Vector3(0, 0, 0.9f);
        }

        Gridn.GetComponent<TTT_Box>().FillGrid(targetConfig);

    }

    void ReadFromFile() 
    {
        for (int i = 0; i < 10; i++)
            BatchesOfConfig.Add(new List<TTT_Row>());


        //Access text page
        TextAsset trainingFile = Resources.Load<TextAsset>("datafile");
        //Read lines
        List<string> fileLines = trainingFile.text.Split('\n').ToList();
                
        for(int i=0; i<fileLines.Count; i++)
        {
            string line = fileLines[i];

            if(line != "")
            {
                int zCount = 0;
                TTT_Row newRow = new TTT_Row(line);

                for (int j = 0; j < newRow.fillValues.Count; j++)
                {
                    if (newRow.fillValues[j] == 0)
                        zCount++;
                }

                counter++;
                // A board's batch index is its number of pieces, so the 10 lists cover 0 to 9
                // pieces, a full board included.
                BatchesOfConfig[9-zCount].Add(newRow);
                // The row is filed before sorting, so lines read later can find it as a parent.
                SortConfig(newRow, zCount);

            }
        }
    }

    void WriteIntoFile()
    {
        // Writes datafile.csv in the working directory, not the Resources asset read above, batch
        // by batch, so boards precede their children.
        StreamWriter wt = new StreamWriter("datafile.csv");

        for(int i = 0; i < BatchesOfConfig.Count; i++)
        {
            //Run through all the configurations

            for(int j=0; j<BatchesOfConfig[i].Count; j++)
            {
                string fileString = "";

                for (int k = 0; k < BatchesOfConfig[i][j].fillValues.Count; k++) 
                    fileString += BatchesOfConfig[i][j].fillValues[k].ToString() + ",";

                Debug.Log("Wrote: " + fileString.Substring(0, fileString.Length - 1));
                wt.WriteLine(fileString + BatchesOfConfig[i][j].tag);
            }
        }

        wt.Close();
    }

}
