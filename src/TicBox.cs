/*
 * Clears the square's text when the object starts.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TicBox : MonoBehaviour
{
    public TMP_Text inSquare;

    void Start()
    {
        inSquare.text = "";
    }
}
