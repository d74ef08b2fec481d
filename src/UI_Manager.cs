using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UI_Manager : MonoBehaviour
{
    [Header("The scripts")]
    public DataHandler data;
    public GradDescViz gd;
    public CameraController GradCam;
    public Chatman_Manager chatman;
    private NeuralNetworkVisualizer nn;
    private GameObject NNObject;

    [Header("The panels")]
    [SerializeField] GameObject PreTrainPanel;
    [SerializeField] GameObject TrainingPanel;
    [SerializeField] GameObject ChatPanel;
    [SerializeField] GameObject LoadingPanel;

    [SerializeField] GameObject infoPanel1;
    [SerializeField] GameObject infoPanel2;
    
    [Header("The elements")]
    [SerializeField] Image Plot2DBox;
    [SerializeField] Slider XAxisSlider;
    [SerializeField] Slider YAxisSlider;
    [SerializeField] GameObject Plot2DObj;

    [SerializeField] GameObject LossGraphObj;
    [SerializeField] Button LossGraphButton;
    [SerializeField] Button ChatPanelButton;
    [SerializeField] Button StopTrainingButton;
    [SerializeField] Button PlayGameButton;

    private bool isInfoPanel1Showing;
    private bool isInfoPanel2Showing;
    private bool isGraphShowing;
    private bool isChatPanelShowing;

    private float plot2DWidth;
    private float plot2DHeight;

    void Awake()
    {
        // nn is fetched before showStartupPanel because StartPlot2D reads nn.surfaceRange for the
        // slider ranges.
        nn = data.gameObject.GetComponent<NeuralNetworkVisualizer>();
        showStartupPanel();

        nn.InitialiseFields();
    }

    void Update()
    {
        //isTyping ensures that no key interrupts typing processes in the chatbot
        
        //show info 1: i button, show info 2: o button, during the PreTraining panel

        //For general information
        if (Input.GetKeyDown(KeyCode.I) && !chatman.isTyping && PreTrainPanel.activeInHierarchy)
        {
            ToggleInfoPanel2(isInfoPanel1Showing);
            ToggleInfoPanel1(!isInfoPanel1Showing);
        }

        if (Input.GetKeyDown(KeyCode.O) && !chatman.isTyping && PreTrainPanel.activeInHierarchy)
        {
            ToggleInfoPanel1(isInfoPanel2Showing);
            ToggleInfoPanel2(!isInfoPanel2Showing);
        }


        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (PreTrainPanel.activeInHierarchy)
                Application.Quit();

            else if (TrainingPanel.activeInHierarchy)
                StopTraining();
        }
    }

    
    public void showStartupPanel()
    {
        //No gradient mesh is rendered
        if(gd.gameObject.GetComponent<MeshRenderer>() != null)
        {
            gd.CleanupPoints();
            gd.DeleteSurface();
        }

        ToggleInfoPanel1(false);
        ToggleInfoPanel2(false);

        TrainingPanel.SetActive(false);
        PreTrainPanel.SetActive(true);

        // The chat panel is enabled here and then hidden by HideChatPanel below, so it ends closed
        // with its button reading LEARN MORE.
        ChatPanel.SetActive(true);

        StartPlot2D();
        HideGraph();
        HideChatPanel();
    }

    private void StartPlot2D()
    {

        //Display 2D gradient plot 
        //Slider is only for Plot2D
        XAxisSlider.maxValue = nn.surfaceRange;
        YAxisSlider.maxValue = nn.surfaceRange;

        //Legit range for the 2D plot box
        XAxisSlider.minValue = -nn.surfaceRange;
        YAxisSlider.minValue = -nn.surfaceRange;

        XAxisSlider.value = 0;
        YAxisSlider.value = 0;

        // The box size is cached here, so ChangePlot2DPt scales by the size the box had when this
        // screen last opened.
        plot2DHeight = Plot2DBox.rectTransform.rect.height;
        plot2DWidth = Plot2DBox.rectTransform.rect.width;

        ChangePlot2DPt();
    }

    public void ChangePlot2DPt()
    {
        //Values ranging from (-surfaceRange, surfaceRange)
        //Normalise to plot2D box
        float XVal = XAxisSlider.value * plot2DWidth / (nn.surfaceRange * 2);
        float YVal = YAxisSlider.value * plot2DHeight / (nn.surfaceRange * 2);

        Plot2DObj.GetComponent<RectTransform>().anchoredPosition = new Vector2(XVal, YVal);
        
        // The label shows the raw slider values to two decimals, e.g. "( 2.50, -1.00)".
        Plot2DObj.transform.GetChild(0).GetChild(0).GetComponent<TMP_Text>().text = string.Format("( {0:F2}, {1:F2})", XAxisSlider.value, YAxisSlider.value);

    }

    //Starts the training
    public void StartTraining()
    {
        LoadingPanel.SetActive(true);
        // The loading panel hides itself after a fixed 10 seconds; StopTraining uses 2.
        Invoke(nameof(HideLoadingPanel), 10f);

        nn.StartTraining(XAxisSlider.value, YAxisSlider.value);

        ToggleInfoPanel1(false);
        ToggleInfoPanel2(false);

        PreTrainPanel.SetActive(false);
        ChatPanel.SetActive(false);

        TrainingPanel.SetActive(true);
        

        GradCam.returnToNormalPos();

        // Relabels the stop button and hides the play button until ShowPlayGameButton is called.
        ShowTrainingButton();

        HideGraph();
        HideChatPanel();
    }

    private void HideLoadingPanel()
    {
        LoadingPanel.SetActive(false);
    }

    //Halts the training
    public void StopTraining()
    {
        nn.CleanupTraining();
        LoadingPanel.SetActive(true);
        Invoke(nameof(HideLoadingPanel), 2f);

        GradCam.returnToNormalPos();
        // showStartupPanel also resets both sliders to 0 and closes the graph and chat panel.
        showStartupPanel();
    }

    //Starts the website version (TTT)
    public void PlayTheGame()
    {
        // The scene name must match a scene in the build settings, or the load fails.
        SceneManager.LoadScene("TTT_WebsiteScene");
    }



    //Button interactions

    private void HideGraph()
    {
        isGraphShowing = false;
        LossGraphObj.SetActive(false);
        // The graph button stays visible while the graph is hidden, so the graph can be reopened.
        LossGraphButton.gameObject.SetActive(true);
        LossGraphButton.transform.GetChild(0).GetComponent<TMP_Text>().text = "SHOW GRAPH";
    }

    //The graph shows the loss over the epochs
    public void toggleGraph()
    {
        if (!isGraphShowing)
        {
            isGraphShowing = true;

            LossGraphObj.SetActive(true);
            // Showing the graph hides the chat button, and toggleChatPanel hides the graph button
            // in turn, so these buttons never open both panels together.
            ChatPanelButton.gameObject.SetActive(false);

            LossGraphButton.transform.GetChild(0).GetComponent<TMP_Text>().text = "HIDE GRAPH";
        }
        else
        {
            isGraphShowing = false;

            LossGraphObj.SetActive(false);
            ChatPanelButton.gameObject.SetActive(true);

            LossGraphButton.transform.GetChild(0).GetComponent<TMP_Text>().text = "SHOW GRAPH";
        }
    }

    private void HideChatPanel()
    {
        isChatPanelShowing = false;

        ChatPanel.SetActive(false);
        ChatPanelButton.gameObject.SetActive(true);
        ChatPanelButton.transform.GetChild(0).GetComponent<TMP_Text>().text = "LEARN MORE";
    }

    public void toggleChatPanel()
    {
        if (!isChatPanelShowing)
        {
            isChatPanelShowing = true;
            

            ChatPanel.SetActive(true);
            LossGraphButton.gameObject.SetActive(false);

            ChatPanelButton.transform.GetChild(0).GetComponent<TMP_Text>().text = "HIDE CHAT";
        }
        else
        {
            isChatPanelShowing = false;

            ChatPanel.SetActive(false);
            LossGraphButton.gameObject.SetActive(true);

            ChatPanelButton.transform.GetChild(0).GetComponent<TMP_Text>().text = "LEARN MORE";
        }
    }




    #region Info Panels
    private void ToggleInfoPanel1(bool toState)
    {
        infoPanel1.SetActive(toState);
        isInfoPanel1Showing = toState;
    }

    private void ToggleInfoPanel2(bool toState)
    {
        infoPanel2.SetActive(toState);
        isInfoPanel2Showing = toState;
    }
    #endregion

    #region TrainingPanel Buttons
    public void ShowTrainingButton()
    {
        // One button serves both states: it reads STOP TRAINING while training runs and RESTART
        // TRAINING once ShowPlayGameButton has been called.
        StopTrainingButton.transform.GetChild(0).GetComponent<TMP_Text>().text = "STOP\nTRAINING";
        PlayGameButton.gameObject.SetActive(false);
    }

    public void ShowPlayGameButton()
    {
        StopTrainingButton.transform.GetChild(0).GetComponent<TMP_Text>().text = "RESTART\nTRAINING";
        PlayGameButton.gameObject.SetActive(true);
    }
    #endregion
}
