/*
 * Runs a training session through DataHandler and shows it as a reduced network drawing, a loss
 * graph and a descent path on a loss surface. StartTraining locks the dashboard and starts
 * InitializeNetwork, which sends the settings. Four seconds later VisualizePythonNetwork draws up
 * to 16 neurons per layer, linking neighbouring layers. KeepUpdatingNetwork then fetches each
 * epoch in turn, recolours connections, plots the loss, rebuilds the surface and extends the path.
 * CleanupTraining stops the session, destroys what was drawn and unlocks the dashboard.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;


public class NeuralNetworkVisualizer : MonoBehaviour
{

    [Header("Prefabs")]
    public GameObject neuronPrefab;
    public LineRenderer connectionPrefab;
    public LineRenderer GraphConnectionPrefab;
    public Transform[] layerParents;
    public TextAsset csvData;
    public DataHandler data;
    public GradDescViz gd;

    [Header("Network Configuration")]
    public int[] layerSizes = { 9, 1584, 720, 360, 216, 180, 108, 72, 36, 16, 4 };

    [Header("UI Elements")]
    public UI_Manager uim;
    public TMP_Text lossText;
    public TMP_Text[] layerTexts;
    public Slider TrainingProgressSlider;
    public TMP_Text TrainingProgressText;
    public string UriHeader;
    public float learningRate;
    public int epochs;
    public int batchSize;
    public float dropoutProbability;
    /// <summary>
    /// Both values are sent unchanged in the start request.
    /// </summary>
    public float surfaceRange;
    public float resolution;
    /// <summary>
    /// Set by StartTraining and sent as weight1 and weight2.
    /// </summary>
    [HideInInspector]
    public float w1_Weight;
    [HideInInspector]
    public float w2_Weight;
    /// <summary>
    /// These bound the random colours of hidden connections and clamp output-layer weights in
    /// UpdateVisuals.
    /// </summary>
    public float MinValue;
    public float MaxValue;

    [Header("Dashboard Elements")]
    [Space]
    [SerializeField] private GameObject dashboardPanel;
    [SerializeField] private Slider learningRateSlider;
    [SerializeField] private TMP_Text learningRateText;
    [SerializeField] private Slider epochSlider;
    [SerializeField] private TMP_Text epochText;
    [SerializeField] private Slider batchSizeSlider;
    [SerializeField] private TMP_Text batchSizeText;
    [SerializeField] private Slider dropoutSlider;
    [SerializeField] private TMP_Text dropoutText;
    [SerializeField] private Button StartButton;
    [SerializeField] private Button StopButton;

    [Header("Graph Elements")]
    [SerializeField] private Image GraphBox;
    [SerializeField] private GameObject PlotPtObj;
    [SerializeField] private float yOffset;
    private float graphWidth;
    private float graphHeight;
    private GameObject Graphptr;
    /// <summary>
    /// Read only by shuffleArray, which reorders the first dataSize entries together with the
    /// labels.
    /// </summary>
    public static double[][] trainingInputs;
    public static double[][] trainingLabels;
    public int dataSize;
    private List<GameObject> neurons;
    private List<LineRenderer> connections;
    /// <summary>
    /// CleanupTraining replaces both queues with empty ones, so a new object is instantiated
    /// whenever a pool is empty.
    /// </summary>
    private Queue<GameObject> neuronPool;
    private Queue<LineRenderer> connectionPool;
    private Coroutine co;
    /// <summary>
    /// For example, a layer of 1584 draws 16 neurons and a layer of 9 draws 9, so two adjacent
    /// capped layers are joined by 256 connections.
    /// </summary>
    private const int maxVisibleNeurons = 16;

    private void Awake()
    {
        // The graph size is read once here, and UpdateGraph scales every point by it.
        graphHeight = GraphBox.rectTransform.rect.height;
        graphWidth = GraphBox.rectTransform.rect.width;
        // Both buttons start disabled until CleanupTraining enables Start.
        StartButton.interactable = false;
        StopButton.interactable = false;
    }
    /// <summary>
    /// Resets any session first, then pushes the stored values into the sliders so the dashboard
    /// shows them.
    /// </summary>
    public void InitialiseFields()
    {

        CleanupTraining();
        learningRateSlider.value = learningRate;
        epochSlider.value = epochs;
        batchSizeSlider.value = batchSize;
        dropoutSlider.value = dropoutProbability;

    }

    public void CleanupTraining()
    {
        // co is set as soon as training starts, and a visualisation still waiting to start is
        // cancelled, so a stop during the wait before it also tells the server.
        CancelInvoke("VisualizePythonNetwork");
        if (co != null)
        {
            StopCoroutine(co);
            StartCoroutine(data.StopTraining());
        }

        // layerTexts is indexed alongside layerParents, so it needs at least as many entries.
        for (int i = 0; i < layerParents.Length; i++)
        {
            layerTexts[i].text = "";
            Transform parent = layerParents[i].transform;
            if (parent.childCount > 0)
            {
                foreach (Transform t in parent)
                {
                    Destroy(t.gameObject);
                }
            }
        }
        if (GraphBox.transform.childCount > 0)
        {
            // Children are iterated through the RectTransform. Destroyed objects remain until the
            // end of the frame, so the loop still visits all of them.
            foreach (RectTransform t in GraphBox.rectTransform)
            {
                Destroy(t.gameObject);
            }

        }
        // Fresh lists restart connection indices at 0 for the next drawing, and UpdateVisuals
        // depends on those indices.
        neurons = new List<GameObject>();
        connections = new List<LineRenderer>();
        neuronPool = new Queue<GameObject>();
        connectionPool = new Queue<LineRenderer>();
        TrainingProgressSlider.gameObject.SetActive(false);
        TrainingProgressSlider.value = 0;
        TrainingProgressText.text = "";
        lossText.text = "";
        // Hides the graph's parent panel, which StartTraining shows again.
        GraphBox.transform.parent.gameObject.SetActive(false);
        learningRateSlider.interactable = true;
        epochSlider.interactable = true;
        batchSizeSlider.interactable = true;
        dropoutSlider.interactable = true;
        StartButton.interactable = true;
        StopButton.interactable = false;
    }

    /// <summary>
    /// Slider values become the training settings. Epochs and batch size are cast to int, which
    /// truncates, so 12.7 becomes 12.
    /// </summary>
    public void StartTraining(float w1Weight, float w2Weight)
    {
        w1_Weight = w1Weight;
        w2_Weight = w2Weight;
        StartButton.interactable = false;
        StopButton.interactable = true;
        GraphBox.transform.parent.gameObject.SetActive(true);
        learningRateSlider.interactable = false;
        epochSlider.interactable = false;
        batchSizeSlider.interactable = false;
        dropoutSlider.interactable = false;
        learningRate = learningRateSlider.value;
        epochs = (int)epochSlider.value;
        batchSize = (int)batchSizeSlider.value;
        dropoutProbability = dropoutSlider.value;

        co = StartCoroutine(InitializeNetwork());
    }

    IEnumerator InitializeNetwork()
    {
        // Learning rate is sent to three decimals, matching the slider text format; the other
        // values use default float formatting. All are written with a dot, whatever the locale.
        string request = FormattableString.Invariant($"{UriHeader}?epochs={epochs}&batchSize={batchSize}&learningRate={learningRate:F3}&dropoutProbability={dropoutProbability}&weight1={w1_Weight}&weight2={w2_Weight}&surfaceRange={surfaceRange}&resolution={resolution}");
        Debug.Log(request);
        // Waits for DataHandler's connection coroutine to finish before scheduling the drawing.
        yield return StartCoroutine(data.StartConnection(request));
        // Drawing is delayed by four seconds.
        Invoke("VisualizePythonNetwork", 4f);
    }

    void VisualizePythonNetwork()
    {
        // Without a uuid, nothing is drawn and no updates start.
        if (data.uuid != null)
        {
            Debug.Log("Handshake");
            for (int i = 0; i < layerParents.Length; i++)
            {
                int count = Mathf.Min(layerSizes[i], maxVisibleNeurons);
                layerTexts[i].text = layerSizes[i].ToString() + "\nnodes";
                for (int j = 0; j < count; j++)
                {
                    GameObject neuron = GetPooledNeuron(layerParents[i]);
                    // Neurons sit 2 units apart along negative local z. The j-th is at z = -2j, so
                    // 16 neurons span 0 to -30.
                    neuron.transform.localPosition = new Vector3(0, 0, -j * 2);
                    neurons.Add(neuron);
                }
            }

            for (int i = 1; i < layerParents.Length; i++)
            {
                int currentcount = Mathf.Min(layerSizes[i], maxVisibleNeurons);
                int prevcount = Mathf.Min(layerSizes[i - 1], maxVisibleNeurons);
                for (int j = 0; j < currentcount; j++)
                {
                    // Every layer's neurons are added before any connection, and connections are
                    // parented to the later layer. The first children of each parent are therefore
                    // its neurons.
                    GameObject neuronA = layerParents[i].GetChild(j).gameObject;
                    for (int k = 0; k < prevcount; k++)
                    {

                        GameObject neuronB = layerParents[i - 1].GetChild(k).gameObject;
                        // Connections are stored ordered by layer, then neuron j, then previous
                        // neuron k. UpdateVisuals repeats this order to index them.
                        LineRenderer connection = GetPooledConnection(layerParents[i]);
                        connection.SetPosition(0, neuronA.transform.position);
                        connection.SetPosition(1, neuronB.transform.position);
                        connections.Add(connection);
                    }
                }
            }

            lossText.text = "loss: NA";
            TrainingProgressSlider.gameObject.SetActive(true);
            TrainingProgressSlider.maxValue = epochs;
            TrainingProgressSlider.value = 0;
            TrainingProgressText.text = $"0/{epochs} epochs";

            // Runs only once a uuid was obtained, as UpdateVisuals needs the connections above.
            co = StartCoroutine(KeepUpdatingNetwork());
        }

    }

    IEnumerator KeepUpdatingNetwork()
    {
        // Five seconds pass before the first epoch is requested.
        yield return new WaitForSeconds(5);

        for (int currentEpoch = 1; currentEpoch <= epochs; currentEpoch++)
        {
            Debug.Log($"Current Epoch: {currentEpoch}");
            // Each epoch takes at least two seconds, and its request is waited for as well, so
            // epochData below is this epoch's even when the server answers late.
            Coroutine request = StartCoroutine(data.GetData(currentEpoch));
            yield return new WaitForSeconds(2f);
            yield return request;
            UpdateVisuals(currentEpoch);
            UpdateGraph(currentEpoch, data.epochData.trainingLoss);
            // GenerateSurface completes inside StartCoroutine, so the surface is rebuilt from the
            // current LossVertices before the new point is added.
            StartCoroutine(gd.GenerateSurface());
            // consideredWeights supplies the point's x and z, and the loss supplies its height.
            gd.UpdateGradient(data.epochData.consideredWeights, (float)data.epochData.trainingLoss);
        }
        // Reached only after all epochs have been shown.
        uim.ShowPlayGameButton();
    }

    private void UpdateVisuals(int currentEpoch)
    {
        // connectionIndex walks connections in creation order, while weightIndex counts only
        // connections into the last layer. epochData.weights therefore needs one entry per drawn
        // output connection: 16 times 4 = 64 with the default sizes.
        int connectionIndex = 0;
        int weightIndex = 0;
        for (int i = 1; i < layerSizes.Length; i++)
        {
            int currentcount = Mathf.Min(layerSizes[i], maxVisibleNeurons);
            int prevcount = Mathf.Min(layerSizes[i - 1], maxVisibleNeurons);
            for (int j = 0; j < currentcount; j++)
            {
                for (int k = 0; k < prevcount; k++)
                {
                    Color col;
                    float weight;
                    // Only connections into the last layer show server weights. Every earlier
                    // connection gets a fresh random value each epoch.
                    if (i != layerSizes.Length - 1)
                    {
                        // For example, with MinValue -1 and MaxValue 1, a draw of 0.25 becomes
                        // -0.5, giving blue at brightness 0.5.
                        float value = UnityEngine.Random.Range(0f, 1f) * (MaxValue - MinValue) + MinValue;
                        col = value > 0 ? Color.red : Color.blue;
                        weight = Mathf.Clamp01(Mathf.Abs(value));
                    }
                    else
                    {
                        // With bounds -1 and 1, a weight of 0.3 gives red times 0.6, while -2 is
                        // clamped to -1 and gives blue times 2.
                        float value = data.epochData.weights[weightIndex];
                        col = value > 0 ? Color.red : Color.blue;
                        // Weight is clamped to [MinValue, MaxValue], and its size doubled to
                        // brighten the colour.
                        weight = Mathf.Abs(Mathf.Max(Mathf.Min(value, MaxValue), MinValue)) * 2;
                        weightIndex++;
                    }


                    // Multiplying the colour scales its alpha too, so weaker connections are also
                    // more transparent.
                    connections[connectionIndex].material.color = col * weight;
                    connectionIndex++;
                }
            }
        }
        lossText.text = $"loss: {data.epochData.trainingLoss}";
        TrainingProgressSlider.value = currentEpoch;
        TrainingProgressText.text = $"{currentEpoch}/{epochs} epochs";
    }

    void UpdateGraph(int epochNum, double lossValue)
    {
        // Epochs are spaced evenly, so the last one lands at graphWidth. For example, 10 epochs
        // over a width of 500 put epoch 3 at 150.
        float scaledX = epochNum * (graphWidth / epochs);
        // Loss is scaled by 50 and capped at 100: a loss of 0.4 plots at 20, and 3 plots at 100.
        // The lower floor is -yOffset - graphHeight / epochs.
        float scaledY = (float)Math.Max(Math.Min(lossValue * 50, 100), -yOffset - (graphHeight / epochs));
        GameObject plotPoint = Instantiate(PlotPtObj, GraphBox.rectTransform);
        plotPoint.GetComponent<RectTransform>().anchoredPosition = new Vector2(scaledX, scaledY);
        plotPoint.name = (epochNum + 1).ToString();
        // Every point after the first epoch's is linked back to the previous point, with both ends
        // raised 0.1 in world y.
        if (epochNum > 1 && Graphptr != null)
        {
            LineRenderer link = Instantiate(GraphConnectionPrefab, plotPoint.transform);
            link.SetPosition(0, new Vector3(plotPoint.transform.position.x, plotPoint.transform.position.y + 0.1f, plotPoint.transform.position.z));
            link.SetPosition(1, new Vector3(Graphptr.transform.position.x, Graphptr.transform.position.y + 0.1f, Graphptr.transform.position.z));
            link.material.color = Color.red;
        }

        Graphptr = plotPoint;
    }

    public void ChangeSliderTextValue(Slider slider)
    {
        // The label is the first child of the slider's last child, so the slider hierarchy must
        // keep it in that place. The value is shown with three decimals.
        slider.transform.GetChild(slider.transform.childCount - 1).GetChild(0).GetComponent<TMP_Text>().text = $"{slider.value:F3}";
    }
    private GameObject GetPooledNeuron(Transform parent)
    {
        // A queued neuron is reactivated and reparented; otherwise a new one is instantiated under
        // parent.
        if (neuronPool.Count > 0)
        {
            GameObject neuron = neuronPool.Dequeue();
            neuron.SetActive(true);
            neuron.transform.SetParent(parent);
            return neuron;
        }
        else
        {
            return Instantiate(neuronPrefab, parent);
        }
    }

    private LineRenderer GetPooledConnection(Transform parent)
    {
        // Works like GetPooledNeuron, reactivating the connection's GameObject before reparenting
        // it.
        if (connectionPool.Count > 0)
        {
            LineRenderer connection = connectionPool.Dequeue();
            connection.gameObject.SetActive(true);
            connection.transform.SetParent(parent);
            return connection;
        }
        else
        {
            return Instantiate(connectionPrefab, parent);
        }
    }

    (double[][], double[][]) shuffleArray()
    {
        // Each step picks a random slot among the first left indices, copies that input and label
        // pair, then moves the last remaining index into the slot. For example, with order 0,1,2,
        // picking slot 0 yields sample 0 and leaves 2,1. The returned arrays share their rows with
        // the static ones.
        System.Random rng = new System.Random();
        int left = dataSize;
        double[][] shuffledInputs = new double[dataSize][];
        double[][] shuffledLabels = new double[dataSize][];
        int[] order = new int[dataSize];
        for (int i = 0; i < dataSize; i++)
        {
            order[i] = i;
        }
        for (int i = 0; i < dataSize; i++)
        {
            int index = rng.Next(0, left);
            shuffledInputs[i] = trainingInputs[order[index]];
            shuffledLabels[i] = trainingLabels[order[index]];
            order[index] = order[left - 1];
            left--;
        }
        return (shuffledInputs, shuffledLabels);
    }
    double[] classifyIntoFloat(string label)
    {
        // Maps a label to a four-element one-hot vector. Unknown labels get the same vector as
        // dontknow.
        switch (label)
        {
            case "dontknow":
                return new double[] { 1, 0, 0, 0 };
            case "surewin":
                return new double[] { 0, 1, 0, 0 };
            case "suretie":
                return new double[] { 0, 0, 1, 0 };
            case "sureloss":
                return new double[] { 0, 0, 0, 1 };
            default:
                return new double[] { 1, 0, 0, 0 };
        }
    }

}
