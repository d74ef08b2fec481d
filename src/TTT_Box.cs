/*
 * Draws one tic-tac-toe board: FillGrid maps each cell code of a TTT_Row to a sprite and shows its
 * tag, and ButtonClick folds or unfolds the board boxes that TTT_Visualisation nests under this
 * one.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TTT_Box : MonoBehaviour
{
    [SerializeField] Sprite X_Image;
    [SerializeField] Sprite O_Image;

    [HideInInspector]public bool haschildren = false;
    public Image[] ValuesText;
    public TMP_Text TagText;

    bool showsChildren = true;

    public void FillGrid(TTT_Row gridValues)
    {
        for(int i=0; i<gridValues.fillValues.Count; i++)
        {
            // Cell codes: -1 shows O, 3 shows X, and anything else (0 for an empty cell) clears
            // the image.
            if (gridValues.fillValues[i] == -1)
                ValuesText[i].sprite = O_Image;
            
            else if (gridValues.fillValues[i] == 3)
                ValuesText[i].sprite = X_Image;
            
            else
                ValuesText[i].sprite = null;

        }

        TagText.text = gridValues.tag;    
    }

    public void ButtonClick()
    {
        //Executes when you click on another TTT_Box transform
        //Used to show or hide children boxes

        if(transform.childCount > 2)
        {
            // Children from index 2 on are nested boxes; the first two are the box's own parts and
            // stay visible.
            for (int i = 2; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(!showsChildren);
            }
            showsChildren = !showsChildren;
        }


    }
}
