/*
 * Builds the training dashboard scene: prefabs kept outside the scene, the network object with its
 * data handler, visualizer and gradient surface, a camera, and a Canvas of panels, sliders,
 * buttons and a chat panel. It then fills each script's fields, either directly or by name through
 * Wire. Buttons and sliders are bound here to UI_Manager, visualizer and chat methods, so the
 * host's click, slide and type commands reach the scripts. Engine.Load calls Awake only after
 * Build returns, so every reference is in place before any script wakes.
 */
using Meta.WitAi.TTS.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using static Ui;

/// <summary>
/// The training dashboard's objects, wired as the inspector wires them; each object is named after
/// the field it fills.
/// </summary>
public static class T5Scene
{
    /// <summary>
    /// Both values feed the visualizer's surfaceRange and resolution below, so the surface's extent
    /// and step are set in one place.
    /// </summary>
    public const float SurfaceRange = 5, Resolution = 0.5f;

    public static void Build()
    {
        // Objects made by Engine.Prefab stay outside the scene: they are never updated, found or
        // shown, and serve only as sources for copies.
        GameObject neuron = Engine.Prefab("neuronPrefab");
        neuron.AddComponent<MeshRenderer>();
        GameObject plotPoint = Engine.Prefab("PlotPtObj");
        plotPoint.AddComponent<RectTransform>();
        plotPoint.AddComponent<Image>();
        GameObject descentPoint = Engine.Prefab("pointPrefab");
        descentPoint.AddComponent<MeshRenderer>();
        GameObject dot = Engine.Prefab("dot");
        dot.AddComponent<MeshRenderer>();
        GameObject piece = Engine.Prefab("piece");
        piece.AddComponent<MeshRenderer>();

        GameObject network = new GameObject("NeuralNetwork");
        DataHandler data = network.AddComponent<DataHandler>();
        NeuralNetworkVisualizer nn = network.AddComponent<NeuralNetworkVisualizer>();
        GradDescViz gd = new GameObject("GradientSurface").AddComponent<GradDescViz>();
        GameObject gradCam = new GameObject("GradCam");
        gradCam.transform.localPosition = new Vector3(0, 10, 0);
        gradCam.AddComponent<Camera>();
        CameraController camera = gradCam.AddComponent<CameraController>();
        GridGen grid = new GameObject("BackgroundGrid").AddComponent<GridGen>();
        UI_Manager ui = new GameObject("UI_Manager").AddComponent<UI_Manager>();
        Chatman_Manager chat = new GameObject("Chatman").AddComponent<Chatman_Manager>();
        GameObject speaker = new GameObject("Speaker");
        AudioSource speakerSource = speaker.AddComponent<AudioSource>();

        GameObject canvas = Make("Canvas");
        GameObject preTrain = Make("PreTrainPanel", canvas);
        Slider learningRate = Slider("learningRateSlider", preTrain, 0.001f, 0.5f, 0);
        Slider epochs = Slider("epochSlider", preTrain, 1, 50, 0);
        Slider batchSize = Slider("batchSizeSlider", preTrain, 1, 128, 0);
        Slider dropout = Slider("dropoutSlider", preTrain, 0, 0.9f, 0);
        // Each lambda captures its own foreach variable, so every slider passes itself to
        // ChangeSliderTextValue.
        foreach (Slider s in new[] { learningRate, epochs, batchSize, dropout })
            s.onValueChanged.AddListener(_ => nn.ChangeSliderTextValue(s));
        Button start = Button("StartButton", preTrain, "START\nTRAINING", ui.StartTraining);
        Image plotBox = Make("Plot2DBox", preTrain).AddComponent<Image>();
        plotBox.rectTransform.sizeDelta = new Vector2(200, 200);
        GameObject plotObj = Make("Plot2DObj", plotBox.gameObject);
        Text("Plot2DLabel", Make("Plot2DMarker", plotObj));
        Slider x = Slider("XAxisSlider", preTrain, -1, 1, 0);
        Slider y = Slider("YAxisSlider", preTrain, -1, 1, 0);
        // Moving either axis slider redraws the same 2D point.
        x.onValueChanged.AddListener(_ => ui.ChangePlot2DPt());
        y.onValueChanged.AddListener(_ => ui.ChangePlot2DPt());
        GameObject info1 = Make("infoPanel1", preTrain);
        GameObject info2 = Make("infoPanel2", preTrain);

        GameObject training = Make("TrainingPanel", canvas);
        Button stopTraining = Button("StopTrainingButton", training, "STOP\nTRAINING", ui.StopTraining);
        Button stop = Button("StopButton", training, "STOP", ui.StopTraining);
        Button playGame = Button("PlayGameButton", training, "PLAY GAME", ui.PlayTheGame);
        TMP_Text loss = Text("lossText", training);
        Slider progress = Slider("TrainingProgressSlider", training, 0, 1, 0);
        TMP_Text progressText = Text("TrainingProgressText", training);
        GameObject layers = Make("layerParents", training);
        GameObject texts = Make("layerTexts", training);
        // layerSizes is read now, from the visualizer's initial field value, because no Awake has
        // run yet, and one parent and one label are made per layer.
        Transform[] layerParents = new Transform[nn.layerSizes.Length];
        TMP_Text[] layerTexts = new TMP_Text[nn.layerSizes.Length];
        for (int i = 0; i < layerParents.Length; i++)
        {
            layerParents[i] = Make("layer" + (i + 1), layers).transform;
            // Layers sit 3 units apart along x starting from -15, so layer1 is at -15, layer2 at
            // -12 and layer3 at -9, all at z 15.
            layerParents[i].localPosition = new Vector3(3 * i - 15, 0, 15);
            layerTexts[i] = Text("layerText" + (i + 1), texts);
        }

        Button graphButton = Button("LossGraphButton", canvas, "SHOW GRAPH", ui.toggleGraph);
        Button chatButton = Button("ChatPanelButton", canvas, "LEARN MORE", ui.toggleChatPanel);
        GameObject lossGraph = Make("LossGraphObj", canvas);
        Image graphBox = Make("GraphBox", lossGraph).AddComponent<Image>();
        graphBox.rectTransform.sizeDelta = new Vector2(400, 200);
        GameObject chatPanel = Make("ChatPanel", canvas);
        TMP_InputField question = Make("questionInputField", chatPanel).AddComponent<TMP_InputField>();
        // Selecting the question field, as the type command does, calls YesTyping, and leaving it
        // calls NoTyping.
        question.onSelect.AddListener(_ => chat.YesTyping());
        question.onDeselect.AddListener(_ => chat.NoTyping());
        TMP_Text message = Text("message", chatPanel);
        VideoPlayer avatar = Make("Avatar", chatPanel).AddComponent<VideoPlayer>();
        GameObject loading = Make("LoadingPanel", canvas);

        nn.neuronPrefab = neuron;
        // The visualizer holds the LineRenderer component of each connection prefab, not the
        // prefab's GameObject.
        nn.connectionPrefab = Engine.Prefab("connectionPrefab").AddComponent<LineRenderer>();
        nn.GraphConnectionPrefab = Engine.Prefab("GraphConnectionPrefab").AddComponent<LineRenderer>();
        nn.layerParents = layerParents;
        nn.layerTexts = layerTexts;
        nn.data = data;
        nn.gd = gd;
        nn.uim = ui;
        nn.lossText = loss;
        nn.TrainingProgressSlider = progress;
        nn.TrainingProgressText = progressText;
        nn.UriHeader = "http://10.1.45.64/startTraining";
        nn.learningRate = 0.05f;
        nn.epochs = 5;
        nn.batchSize = 16;
        nn.dropoutProbability = 0.1f;
        nn.surfaceRange = SurfaceRange;
        nn.resolution = Resolution;
        nn.MinValue = -1;
        nn.MaxValue = 1;
        // dataSize counts the non-empty lines of the final_data text, so a trailing newline or a
        // blank line adds no row.
        nn.dataSize = Resources.Load<TextAsset>("final_data").text.Split('\n', System.StringSplitOptions.RemoveEmptyEntries).Length;
        // Wire fills these fields by their exact declared names, private ones too, searching up
        // through the base classes.
        Wire(nn, "learningRateSlider", learningRate, "epochSlider", epochs, "batchSizeSlider", batchSize, "dropoutSlider", dropout,
            "StartButton", start, "StopButton", stop, "GraphBox", graphBox, "PlotPtObj", plotPoint);

        gd.data = data;
        gd.pointPrefab = descentPoint;
        gd.ConnectionPrefab = Engine.Prefab("ConnectionPrefab").AddComponent<LineRenderer>();
        gd.SurfaceMat = Asset<Material>("SurfaceMat");

        Wire(camera, "sensitivity", 2f);
        Wire(grid, "gridSize", 9, "cellSize", 1f, "dot", dot, "M_light", Asset<Material>("M_light"), "M_Dark", Asset<Material>("M_Dark"),
            "piece", piece, "pieceM_light", Asset<Material>("pieceM_light"), "pieceM_Dark", Asset<Material>("pieceM_Dark"));

        ui.data = data;
        ui.gd = gd;
        // GradCam receives the CameraController component, not the Camera.
        ui.GradCam = camera;
        ui.chatman = chat;
        Wire(ui, "PreTrainPanel", preTrain, "TrainingPanel", training, "ChatPanel", chatPanel, "LoadingPanel", loading,
            "infoPanel1", info1, "infoPanel2", info2, "Plot2DBox", plotBox, "XAxisSlider", x, "YAxisSlider", y, "Plot2DObj", plotObj,
            "LossGraphObj", lossGraph, "LossGraphButton", graphButton, "ChatPanelButton", chatButton,
            "StopTrainingButton", stopTraining, "PlayGameButton", playGame);

        // The TTSSpeaker is added to the Speaker object that already holds speakerSource, so both
        // fields point into one object.
        Wire(chat, "questionInputField", question, "nn", nn, "data", data, "message", message, "_speaker", speaker.AddComponent<TTSSpeaker>(),
            "_vp", avatar, "_speakerSource", speakerSource, "role", "a patient teacher of neural networks",
            "knowledgeBase", "neural networks and how they learn. ", "MessagePostfix", "Keep the answer short.",
            "floatingClipVideo", Asset<VideoClip>("floatingClipVideo"), "speakingClipVideo", Asset<VideoClip>("speakingClipVideo"));
    }
}
