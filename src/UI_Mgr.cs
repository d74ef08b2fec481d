/*
 * Writes a grid of cell values into the text labels under TT_Grid.
 */
using System.Collections.Generic;
using UnityEngine;


//UPDATING PLAYER TO WEBSITE
public class UI_Mgr : MonoBehaviour
{
    [SerializeField] private Transform TT_Grid;

    /// <summary>
    /// values[i][j] goes to the label under child j of row child i; 0 shows "0" and any other value
    /// shows "X", so 1 and -1 both give X.
    /// </summary>
    void FillGrid(List<List<int>> values)
    {
        for(int i=0; i<values.Count; i++)
        {
            for(int j=0; j<values[i].Count; j++)
            {
                if(values[i][j] == 0)
                {
                    TT_Grid.GetChild(i).GetChild(j).GetChild(0).GetComponent<TMPro.TMP_Text>().text = "0";
                }
                else 
                {
                    TT_Grid.GetChild(i).GetChild(j).GetChild(0).GetComponent<TMPro.TMP_Text>().text = "X";
                }
            }
        }
    }

    void ChangeParameters()
    {
        
    }




}
