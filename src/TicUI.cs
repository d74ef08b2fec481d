/*
 * Drives the tic-tac-toe scene's side panels, status texts and training videos. The panel open and
 * close handlers swap each panel with its opener buttons, and Update shows the main title only
 * while all three panels are hidden. A batch number moves in half steps from -0.5, meaning not
 * started, through 0 to 3.5. StartTraining, nextBatch and PreviousBatch change it and play the
 * matching clip on vp1, while Update reads it each frame to label it and show or hide the start
 * and navigation buttons. StartAnim toggles a second clip on vp2, and TicMgr calls ShowGameState
 * and HideStateText.
 */
using System.Globalization;
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

public class TicUI : MonoBehaviour
{    
    [SerializeField] 
    private GameObject LeftPanel;

    [SerializeField] 
    private GameObject RightPanel1;
    
    [SerializeField] 
    private GameObject RightPanel2;
    
    [SerializeField] 
    private GameObject RightBtn1;
    
    [SerializeField] 
    private GameObject RightBtn2;

    [SerializeField] 
    private GameObject BackToTrainingBtn;

    [SerializeField] 
    private GameObject MainTitle;
    
    [SerializeField] 
    private TMP_Text statusText;

    [SerializeField] 
    private GameObject testTextBox;

    [SerializeField] 
    private TMP_Text testText;

    [SerializeField] 
    private float hideTextsTimer;

    [SerializeField] 
    private TMP_Text BatchText;

    [SerializeField] 
    private Button startBtn;

    [SerializeField] 
    private Button prevBtn;

    [SerializeField] 
    private Button nextBtn;

    /// <summary>
    /// Start sets this to -0.5, so any inspector value is replaced; the batch positions then run 0,
    /// 0.5 and so on up to 3.5.
    /// </summary>
    [SerializeField] 
    private float batchNo;

    [SerializeField] 
    private VidPlayer vp1,vp2;

    [SerializeField]  
    private TicMgr ticmgr;

    [SerializeField]
    private Button StartAnimBtn;

    // Start is called before the first frame update
    void Start()
    {
        // RightPanel1's parent is switched on so that the panel's activeInHierarchy, read in
        // Update, follows its own flag.
        RightPanel1.transform.parent.gameObject.SetActive(true);
        LeftPanel.SetActive(false);
        RightPanel1.SetActive(false);
        RightPanel2.SetActive(false);
        HideStateText();
        HideTestText();
        batchNo = -0.5f;
        StartAnimBtn.transform.GetChild(0).GetComponent<TMP_Text>().text = "Start";
        // The colors are read from ticmgr, so that reference must be set in the inspector or Start
        // throws.
        StartAnimBtn.gameObject.GetComponent<Image>().color = ticmgr.blueClr;

    }

    // Update is called once per frame
    void Update()
    {
        if (!LeftPanel.activeInHierarchy && !RightPanel1.activeInHierarchy && !RightPanel2.activeInHierarchy)
        {
            MainTitle.SetActive(true);
        }
        else
        {
            MainTitle.SetActive(false);
        }
        if (batchNo >= 0)
        {
            BatchText.text = "BATCH " + batchNo;
        }
        else
        {
            BatchText.text = "-";
        }

        // Any negative value is snapped back to -0.5 and only the start button is shown. prevBtn
        // reappears from 0.5 and nextBtn for 0 to 3, so at 3.5 nextBtn stays as nextBatch left it.
        if (batchNo<0) 
        {
            batchNo = -0.5f;
            prevBtn.gameObject.SetActive(false);
            nextBtn.gameObject.SetActive(false);
            startBtn.gameObject.SetActive(true);
        }
        else if (batchNo >= 0.5f)
            prevBtn.gameObject.SetActive(true);
        if (batchNo >= 0 && batchNo <= 3f)
            nextBtn.gameObject.SetActive(true);
        
    }

    /// <summary>
    /// Shows the passed opener button again along with the back button, undoing openLeftPanel.
    /// </summary>
    public void closeLeftPanel(GameObject btn)
    {
        LeftPanel.SetActive(false);
        BackToTrainingBtn.SetActive(true);
        btn.SetActive(true);
    }

     public void closeRightPanel1()
    {
        RightPanel1.SetActive(false);
        RightBtn1.SetActive(true);
        RightBtn2.SetActive(true);
        BackToTrainingBtn.SetActive(true);
    }
     public void closeRightPanel2()
    {
        RightPanel2.SetActive(false);
        RightBtn1.SetActive(true);
        RightBtn2.SetActive(true);
        BackToTrainingBtn.SetActive(true);
    }

    public void openLeftPanel(GameObject btn)
    {
        BackToTrainingBtn.SetActive(false);
        btn.SetActive(false);
        LeftPanel.SetActive(true);
    }

    public void openRightPanel1()
    {
        BackToTrainingBtn.SetActive(false);
        RightBtn1.SetActive(false);
        RightBtn2.SetActive(false);
        RightPanel1.SetActive(true);
    }
    public void openRightPanel2()
    {
        BackToTrainingBtn.SetActive(false);
        RightBtn1.SetActive(false);
        RightBtn2.SetActive(false);
        RightPanel2.SetActive(true);
    }

    public void ShowGameState(string msg)
    {
        Debug.Log(msg);
        statusText.text = msg;
    }

    public void ShowErrorMsg(string msg)
    {
        Debug.Log(msg);
        testTextBox.SetActive(true);
        testText.text = msg;
    }

    public void HideStateText()
    {
         statusText.text = "-";
    }

    public void HideTestText()
    {
        testTextBox.SetActive(false);
        testText.text = "-";
    }

    public void StartTraining()
    {
        // Acts only before training starts, and plays clip 0 first. Because -0.5 is exact in
        // binary, the float-to-double equality holds.
        if (batchNo == -0.5)
        {
            batchNo += 0.5f;
            playVid(batchNo);
            startBtn.gameObject.SetActive(false);
            nextBtn.gameObject.SetActive(true);
        }
    }

    public void StartAnim()
    {
        // The button's label doubles as the toggle state, and Start sets it to "Start".
        if (StartAnimBtn.transform.GetChild(0).GetComponent<TMP_Text>().text == "Start") 
        {
            vp2.PlayVideo("TTT-flow.mp4");
            StartAnimBtn.gameObject.GetComponent<Image>().color = ticmgr.redClr;
            
            StartAnimBtn.transform.GetChild(0).GetComponent<TMP_Text>().text = "Stop";
        }
        else
        {
            vp2.StopVideo();
            StartAnimBtn.gameObject.GetComponent<Image>().color = ticmgr.blueClr;
            StartAnimBtn.transform.GetChild(0).GetComponent<TMP_Text>().text = "Start";
        }
    }

    public void nextBatch()
    {
        batchNo += 0.5f;
        // For example, 3 plus 0.5 gives 3.5, which falls to the else branch: the last clip plays
        // and nextBtn is hidden.
        if (batchNo < 3.5)
        {
            playVid(batchNo);
        }
        else
        {
            batchNo = 3.5f;
            playVid(batchNo);
            nextBtn.gameObject.SetActive(false);
        }
    }

    public void PreviousBatch()
    {
        batchNo -= 0.5f;
        
        // For example, 0.5 minus 0.5 gives 0: clip 0 plays and prevBtn is hidden, so the value
        // cannot go below 0 here.
        if (batchNo > 0)
        {
            playVid(batchNo);
        }
        else
        {
            batchNo = 0;
            playVid(batchNo);
            prevBtn.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The name follows the float's string form with a dot, whatever the locale, for example batch
    /// 1.5 gives "TTT_b1.5.mp4" and batch 2 gives "TTT_b2.mp4".
    /// </summary>
    private void playVid(float batch)
    {
        Debug.Log("TTT_b" + batch.ToString(CultureInfo.InvariantCulture) + ".mp4");
        vp1.PlayVideo("TTT_b" + batch.ToString(CultureInfo.InvariantCulture) + ".mp4");
    }


    public void GoBackToTraining()
    {
        // The scene named here must be in the build's scene list for the load to succeed.
        SceneManager.LoadScene("T5_Scene");
    }

}
