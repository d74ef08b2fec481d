using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Board controller: each child is one square with a TicBox, Image and Button, and child order
/// matches index 0..8 of currentConfig.
/// </summary>
public class TicMgr : MonoBehaviour
{
    [HideInInspector]
    public Color blueClr = new Color(0.78f, 0.94f, 1.0f);

    [HideInInspector]
    public Color redClr = new Color(1.0f, 0.53f, 0.53f);

    [SerializeField]  
    private GameObject StartGamePrompt;

    [SerializeField] 
    private Button AIBtn;

    /// <summary>
    /// Indices 0..8 of squares the service has chosen, in order; UpdateGrid reads the last entry.
    /// </summary>
    private List<int> receivedMoves;

    /// <summary>
    /// One cell per square: 1 for X, -1 for O, 0 for empty. Indices run row by row, so 0-1-2 is the
    /// top row.
    /// </summary>
    private int[] currentConfig;
    
    /// <summary>
    /// -1 while the player places O, 1 while the AI places X; recomputed every frame from
    /// movesLeft while the game goes on.
    /// </summary>
    private int currentPlayer;
    /// <summary>
    /// Starts at 9 and drops once per placed mark, so 9 means no move yet and 0 means a full board.
    /// </summary>
    private int movesLeft;
    /// <summary>
    /// Winner's mark (1 or -1) once a line is found, else 0; reset only by StartfromScratch.
    /// </summary>
    private int currentResult;

    [SerializeField]  
    private TicUI ticUI;        // to call UI functions

    // Start is called before the first frame update
    void Start()
    {
        StartfromScratch();
    }

    // Update is called once per frame
    public void Update()
    {
        // Once the game is over, the end label that FinishGame set stays until StartfromScratch.
        if (currentResult != 0 || movesLeft == 0)
            return;

        // Even count of moves left means the player is to move. The AI goes first from 9, so it
        // always plays on odd counts.
        if (movesLeft % 2 == 0)
        {
            AIBtn.interactable = false;
            AIBtn.transform.GetChild(0).GetComponent<TMP_Text>().text = "YOUR\nMove";

            currentPlayer = -1;
            
        }
        else
        {
            // At 9 the label stays "START\nGAME", set further down.
            if (movesLeft!=9)
                AIBtn.transform.GetChild(0).GetComponent<TMP_Text>().text = "AI\nMOVE";
            currentPlayer = 1;
        }

        if (movesLeft < 9)
            StartGamePrompt.SetActive(false);
        else
        {
            StartGamePrompt.SetActive(true);
            AIBtn.transform.GetChild(0).GetComponent<TMP_Text>().text = "START\nGAME";
        }
    }

    /// <summary>
    /// Square click handler: places O or X per currentPlayer, then asks the service for the reply
    /// after one second if the game goes on.
    /// </summary>
    public void onMoveClick(TicBox tb)
    {
        // Odd counts are the AI's turn, so a click while its reply is awaited is ignored.
        if (movesLeft % 2 != 0)
            return;

        // Lower the moves left
        movesLeft--;

        // Makes the symbol according to current player
        if (currentPlayer == -1)
        {
            tb.inSquare.text = "O";
            tb.gameObject.GetComponent<Image>().color = blueClr;
        }
        else
        {
            tb.inSquare.text ="X"; 
            tb.gameObject.GetComponent<Image>().color = redClr;
        }

        // Disable current button
        tb.gameObject.GetComponent<Button>().interactable = false;

        // Updates the array with the new config
        MakeArray();

        // Checks for winner, if no winner, sends the config
        if (CheckConfig() == 0)
        {
            Debug.Log("We go on");
            // Delayed through Invoke so the player's mark is seen before the AI answers.
            Invoke("SendConfig", 1.0f);
        }
    }


    /// <summary>
    /// The AI button is only clickable before the first move, so this sends the empty board.
    /// </summary>
    public void onAImoveClick()
    {
        AIBtn.interactable = false;

        SendConfig();
    }


    // Fucntion responsible for making the array on a loop
    private int[] MakeArray()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            if (transform.GetChild(i).GetComponent<TicBox>().inSquare.text == "X") 
            {
                currentConfig[i] =1;
            }
            else if (transform.GetChild(i).GetComponent<TicBox>().inSquare.text == "O") 
            {
                currentConfig[i] = -1;
            }
            else
            {
                currentConfig[i] = 0;
            }
        }

        return currentConfig;
    }

    // Fucntion responsible for checking the current configuration of the board
    // Returns 1 if there is a winner
    // Returns 0 if board is not complete
    // Returns -1 if board is full and theres no winner
    private int CheckConfig()
    {

        // Every line is tested, so when two lines hold marks the last matching one sets
        // currentResult.
        Debug.Log("Checking");
        if (currentConfig[0] != 0) {
            if ( currentConfig[0] == currentConfig[1] &&  currentConfig[1] == currentConfig[2]) {
                currentResult = currentConfig[0];
            }
        }
        if (currentConfig[3] != 0) {
            if (currentConfig[3] == currentConfig[4] &&  currentConfig[4] == currentConfig[5]) {
                currentResult = currentConfig[3];
            }
        }
        if (currentConfig[6] != 0) {
            if (currentConfig[6] == currentConfig[7] &&  currentConfig[7] == currentConfig[8]) {
                currentResult = currentConfig[6];
            }
        }
        if (currentConfig[0]!=0) {
            if (currentConfig[0] ==  currentConfig[3] &&  currentConfig[3]== currentConfig[6]) {
                currentResult = currentConfig[0];
            }
        }
        if (currentConfig[1] != 0) {
            if (currentConfig[1] ==  currentConfig[4] && currentConfig[4] ==  currentConfig[7]) {
                currentResult = currentConfig[1];
            }
        }
        if (currentConfig[2] != 0) {
            if (currentConfig[2] ==  currentConfig[5] &&  currentConfig[5] ==  currentConfig[8]) {
                currentResult = currentConfig[2];
            }
        }
        if (currentConfig[0]!=0) {
            if (currentConfig[0] ==  currentConfig[4] && currentConfig[4] ==currentConfig[8]) {
                currentResult =currentConfig[0];
            }
        }
        if (currentConfig[2] != 0) {
            if (currentConfig[2] == currentConfig[4] && currentConfig[4] == currentConfig[6]) {
                currentResult =currentConfig[2];
            }
        }

        if (currentResult == 0)
        {
            // No winner and 0 moves left means a full board, reported as a tie.
            if (movesLeft == 0)
            {
                FinishGame();
                return -1;
            }
            else return 0;
        }

        else
        {
            FinishGame();
            return 1;
        }

    }


    // This function will send the current predicting array to python
    // Also sends the first move flag to python
    private void SendConfig()
    {
        string outmsg = "";

        foreach (int i in currentConfig)
        {
            outmsg += "," + i;
        }

        // Substring(1) drops the leading comma added before the first value.
        outmsg = outmsg.Substring(1) + "&firstmove=";

        if (movesLeft == 9) 
            outmsg += "True";
        else 
            outmsg += "False";

        StartCoroutine(getRequest("http://203.0.113.10:80/tictactoe/getNextMove?board=" + outmsg));
        
    }

    // CoRoutine that sends a request to python and recieves the response.
    IEnumerator getRequest(string uri)
    {
        Debug.Log("Into the message sender");
        using UnityWebRequest uwr = UnityWebRequest.Get(uri);
        yield return uwr.SendWebRequest();

        if (uwr.result != UnityWebRequest.Result.Success)
        {
            Debug.Log("Error While Sending: " + uwr.error);
            // The AI button asks again for the move that did not come.
            AIBtn.interactable = true;
        }
        else
        {
            // Reads one digit, 1..9, at the third character from the end of the reply; a reply of
            // another shape throws here or gives a wrong square.
            int value = int.Parse(uwr.downloadHandler.text[uwr.downloadHandler.text.Length - 3].ToString());     // This gives integer value of recieved content
            Debug.Log("Received: " + (value-1));        // '(value-1)' is done to compensate the fact that python sends values from 1 to 9 whereas in unity it is from 0 to 8.
            receivedMoves.Add((value-1));          
            
            // Service squares are 1-based, so 5 becomes index 4.
            currentConfig[value - 1] = currentPlayer;      // To make array consistent with unity design.
            UpdateGrid();
        }
    }


    // This corresponds to the received response
    private void UpdateGrid()
    {
        Debug.Log("Changed " + receivedMoves[receivedMoves.Count-1] +  " : [ " + currentConfig[0] + " "+currentConfig[1] + " "+currentConfig[2] + " "+currentConfig[3] + " "+currentConfig[4] + " "+currentConfig[5] + " "+currentConfig[6] + " "+currentConfig[7] + " "+currentConfig[8] + " ]");
        movesLeft--;
        // After the AI's opening move, every square becomes clickable for the player.
        if (movesLeft == 8)
        {
            foreach (Transform t in transform)
            {
                t.GetComponent<Button>().interactable = true;
            }
        }

        int square = receivedMoves[receivedMoves.Count-1];
        currentConfig[square] = currentPlayer;

        if (currentPlayer == -1)
        {
            transform.GetChild(square).GetComponent<TicBox>().inSquare.text = "O";
            transform.GetChild(square).GetComponent<Image>().color = blueClr;
        }
        else
        {
            transform.GetChild(square).GetComponent<TicBox>().inSquare.text = "X"; 
            transform.GetChild(square).GetComponent<Image>().color = redClr;
        }

        transform.GetChild(square).GetComponent<Button>().interactable = false; 

        CheckConfig();
    }


    /// <summary>
    /// Resets the board, state and UI for a new game with the AI to move first.
    /// </summary>
    public void StartfromScratch()
    {
        currentConfig = new int[9];
        for (int i=0 ; i<transform.childCount ; i++)
        {
            transform.GetChild(i).GetComponent<TicBox>().inSquare.text = "";
            transform.GetChild(i).GetComponent<Image>().color = Color.white;
            transform.GetChild(i).GetComponent<Button>().interactable = false;
            currentConfig[i] = 0;
        }
        ticUI.HideStateText();
        movesLeft = 9;
        currentPlayer = 1;
        currentResult = 0;

        AIBtn.interactable = true;

        receivedMoves = new List<int>();
    }


    /// <summary>
    /// Locks every square and the AI button, then shows the outcome from currentResult.
    /// </summary>
    private void FinishGame()
    {
        Debug.Log("GameFinish");
        foreach (Transform t in transform)
        {
            t.GetComponent<Button>().interactable = false;
        }
        AIBtn.transform.GetChild(0).GetComponent<TMP_Text>().text = "-";
        AIBtn.interactable = false;

        switch(currentResult)
        {
            case 0:ticUI.ShowGameState("TIED");break;
            // -1 is O, the player's mark, so a win by O means the AI lost.
            case -1:ticUI.ShowGameState("AI LOST");break;
            case 1:ticUI.ShowGameState("AI WON");break;
        }
    }
}
