/*
 * Drives the T5 training scene against the server whose address StandInServer.Start returns,
 * checking the request built from the sliders, the drawing of the network, the epoch progress and
 * loss surface, stopping and restarting, and the sliders, keys, chat, gradient camera and
 * background grid. The training run arrives over time, so tests wait on log lines and texts before
 * asserting. Count<T> counts nodes through MeshRenderer and links through LineRenderer.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using static World;

public class TrainingSceneTests
{
    /// <summary>
    /// Counts only the direct children of the named object that carry a T component.
    /// </summary>
    static int Count<T>(string root) => Find(root).transform.Cast<Transform>().Count(t => t.GetComponent<T>() != null);

    [Fact]
    public void TrainingShowsEachEpochOfTheServersRun()
    {
        Load("T5_Scene");
        Do("slide epochSlider 3", "slide learningRateSlider 0.05", "slide batchSizeSlider 16", "slide dropoutSlider 0.1",
            "slide XAxisSlider 1.5", "slide YAxisSlider -2");
        // Started under a German locale, the request still uses dot decimals, and it sends the
        // learning rate with three decimals, as 0.050.
        DoWithDecimalComma("click StartButton");
        Assert.True(Find("LoadingPanel").activeSelf);
        Assert.Contains("epochs=3&batchSize=16&learningRate=0.050&dropoutProbability=0.1&weight1=1.5&weight2=-2&surfaceRange=5&resolution=0.5", Log);

        WaitFor(() => Log.Contains("Handshake"), 8);
        Assert.Equal("1584\nnodes", Text("layerText2"));
        Assert.Equal(new[] { 9, 16, 16, 4 }, new[] { "layer1", "layer2", "layer10", "layer11" }.Select(Count<MeshRenderer>));
        // Links into layer 2 come from the 9 inputs, each of layers 3 to 10 takes 16 × 16 links,
        // and layer 11 takes 4 × 16.
        Assert.Equal(16 * 9 + 16 * 16 * 8 + 4 * 16, Enumerable.Range(1, 11).Sum(i => Count<LineRenderer>("layer" + i)));

        WaitFor(() => Text("TrainingProgressText") == "3/3 epochs" && Find("PlayGameButton") != null, 20);
        Assert.Null(Find("LoadingPanel"));
        DataHandler data = Find<DataHandler>("NeuralNetwork");
        Assert.Equal($"loss: {data.epochData.trainingLoss}", Text("lossText"));
        LineRenderer[] links = Find("layer11").transform.Cast<Transform>().Select(t => t.GetComponent<LineRenderer>()).Where(l => l != null).ToArray();
        for (int i = 0; i < 64; i++)
        {
            float w = data.epochData.weights[i];
            // A positive weight gives red and any other weight gives blue, scaled by twice
            // min(|w|, 1); w = -0.3 gives blue × 0.6 and w = 2 gives red × 2.
            Color expected = (w > 0 ? Color.red : Color.blue) * (Mathf.Min(Mathf.Abs(w), 1) * 2);
            Assert.Equal(expected, links[i].material.color);
        }
        Do("click LossGraphButton");
        Transform graph = Find("GraphBox").transform;
        Assert.Equal(3, graph.childCount);
        Assert.Equal(new[] { 0, 1, 1 }, graph.Cast<Transform>().Select(p => p.childCount));
        Transform surface = Find("GradientSurface").transform;
        // 21 vertices per side is consistent with a surface range of 5 stepped by 0.5, from -5 to
        // 5.
        Assert.Equal(21 * 21, surface.GetComponent<MeshFilter>().mesh.vertices.Length);
        Assert.Equal(3, Count<MeshRenderer>("GradientSurface"));
        Assert.Equal(2, Count<LineRenderer>("GradientSurface"));
        Vector3 last = surface.Cast<Transform>().Last(t => t.GetComponent<MeshRenderer>() != null).localPosition;
        // The last marker on the surface sits at the considered weights, with the training loss as
        // its height.
        Assert.Equal(new Vector3(data.epochData.consideredWeights[0], (float)data.epochData.trainingLoss, data.epochData.consideredWeights[1]), last);
        // Training started at (1.5, -2) and must end within 0.5 of that point on each axis.
        Assert.True(System.Math.Abs(last.x - 1.5) < 0.5 && System.Math.Abs(last.z + 2) < 0.5);
        Assert.Equal("RESTART\nTRAINING", Label("StopTrainingButton"));
    }

    [Fact]
    public void StoppingEndsTheRunAndClearsTheDashboard()
    {
        Load("T5_Scene");
        // A stop in the wait before the network is drawn ends the run, and nothing is drawn after it.
        Do("click StartButton");
        // The stop comes after the connection line but before the network is drawn.
        WaitFor(() => Log.Contains("Connected... UUID"), 5);
        Do("click StopTrainingButton");
        WaitFor(() => Log.Contains("DONE: Stopped training run " + Find<DataHandler>("NeuralNetwork").uuid), 3);
        Engine.Run(5);
        Assert.DoesNotContain("Handshake", Log);

        // The first epoch's reply reaches the scene only after the two seconds that an epoch takes.
        Do("slide epochSlider 20", "click StartButton");
        WaitFor(() => Log.Contains("Current Epoch: 1"), 20);
        // Sleeps longer than the two seconds an epoch takes, so that the first epoch's reply can
        // arrive.
        System.Threading.Thread.Sleep(2500);
        WaitFor(() => Text("TrainingProgressText") == "1/20 epochs", 5);
        string uuid = Find<DataHandler>("NeuralNetwork").uuid;
        Assert.Equal("1", Find<DataHandler>("NeuralNetwork").epochData.epoch);
        Transform[] layers = Find<NeuralNetworkVisualizer>("NeuralNetwork").layerParents;
        Do("click LossGraphButton");
        Transform graph = Find("GraphBox").transform;
        Assert.Equal(1, graph.childCount);

        Do("click StopTrainingButton");
        int stoppedAt = Log.Length;
        WaitFor(() => Log.Contains("DONE: Stopped training run " + uuid), 3);
        HttpResponseMessage logs = new HttpClient().GetAsync(StandInServer.Start() + $"/trainingLogs?uuid={uuid}&epoch=2").Result;
        // Once stopped, the server no longer answers with logs for the next epoch of that run.
        Assert.Equal(HttpStatusCode.NotFound, logs.StatusCode);
        Engine.Run(2.5f);
        // Only log lines written after the stop are searched for further epochs.
        Assert.DoesNotContain("Current Epoch", Log.Substring(stoppedAt));
        Assert.True(Find("PreTrainPanel").activeSelf);
        Assert.Null(Find("TrainingPanel"));
        // Stopping empties the layers, the graph and the surface, and re-enables the sliders and
        // StartButton.
        Assert.Equal(0, layers.Sum(l => l.childCount));
        Assert.Equal(0, graph.childCount);
        Assert.Null(Find<MeshRenderer>("GradientSurface"));
        Assert.Equal(0, Find("GradientSurface").transform.childCount);
        Assert.True(Find<Slider>("epochSlider").interactable && Find<Button>("StartButton").interactable);

        Do("click StartButton");
        WaitFor(() => Text("TrainingProgressText") == "1/20 epochs", 20);
        // A new run gets a fresh uuid.
        Assert.NotEqual(uuid, Find<DataHandler>("NeuralNetwork").uuid);
        // During training, Escape returns to the pre-training panel instead of quitting.
        Do("key Escape");
        Assert.True(Find("PreTrainPanel").activeSelf);
    }

    [Fact]
    public void StartPointSlidersInfoKeysAndEscape()
    {
        Load("T5_Scene");
        Do("slide XAxisSlider 1.5", "slide YAxisSlider 9", "slide learningRateSlider 0.1234");
        // A Y value of 9 is expected at 5, and both axes scale by 200 / 10, giving (30, 100).
        Assert.Equal(new Vector2(1.5f * 200 / 10, 5f * 200 / 10), Find<RectTransform>("Plot2DObj").anchoredPosition);
        Assert.Equal("( 1.50, 5.00)", Text("Plot2DLabel"));
        Assert.Equal("0.123", Text("learningRateSliderValue"));

        (bool, bool) Panels() => (Find("infoPanel1") != null, Find("infoPanel2") != null);
        Do("key I");
        Assert.Equal((true, false), Panels());
        Do("key O");
        Assert.Equal((false, true), Panels());
        Do("key I");
        Assert.Equal((true, false), Panels());

        // While text is typed into the chat field, O does not switch the panels.
        Do("click ChatPanelButton", "type questionInputField hi", "key O");
        Assert.Equal((true, false), Panels());
        // Escape outside a training run requests that the app quit.
        Do("key Escape");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void GraphAndChatTogglesSwapTheirButtons()
    {
        Load("T5_Scene");
        // Each toggle hides the other toggle's button while its own panel is open, and relabels
        // itself.
        Do("click LossGraphButton");
        Assert.True(Find("LossGraphObj") != null && Find("ChatPanelButton") == null);
        Assert.Equal("HIDE GRAPH", Label("LossGraphButton"));
        Do("click LossGraphButton");
        Assert.True(Find("LossGraphObj") == null && Find("ChatPanelButton") != null);
        Assert.Equal("SHOW GRAPH", Label("LossGraphButton"));

        Do("click ChatPanelButton");
        Assert.True(Find("ChatPanel") != null && Find("LossGraphButton") == null);
        Assert.Equal("HIDE CHAT", Label("ChatPanelButton"));
        Do("click ChatPanelButton");
        Assert.True(Find("ChatPanel") == null && Find("LossGraphButton") != null);
        Assert.Equal("LEARN MORE", Label("ChatPanelButton"));
    }

    [Fact]
    public void ChatTutorAnswersAndSpeaks()
    {
        Load("T5_Scene");
        Do("click ChatPanelButton", "type questionInputField What does dropout do", "key Return");
        WaitFor(() => Text("message") != "", 5);
        // The prompt carries the run's settings with no slider moved.
        Assert.Contains("The batch size is 16, total dataset size is 300, with a dropout probability of 0.1 and a learning rate of 0.05", Log);
        // The reply repeats the question with a question mark added.
        Assert.StartsWith("You asked: What does dropout do?", Text("message"));
        Assert.Contains("Speaking: " + Text("message"), Log);
        Engine.Frame();
        VideoPlayer avatar = Find<VideoPlayer>("Avatar");
        Assert.Equal("speakingClipVideo", avatar.clip.name);
        Assert.True(avatar.isPlaying);
        // The avatar plays the speaking clip and then returns to the floating clip within six
        // seconds.
        WaitFor(() => avatar.clip.name == "floatingClipVideo" && avatar.isPlaying, 6);

        int sent = Log.Split("message readied").Length;
        Do("type questionInputField    ", "key Return");
        Engine.Run(0.5f);
        Assert.Contains("Chat text should not be null or whitespace!", Log);
        // A whitespace-only question logs an error and sends nothing, so the count of "message
        // readied" stays the same.
        Assert.Equal(sent, Log.Split("message readied").Length);
        Do("key I");
        Assert.Null(Find("infoPanel1"));
        Do("click ChatPanelButton", "key I");
        Assert.NotNull(Find("infoPanel1"));
    }

    [Fact]
    public void GradientCameraZoomsPansAndReturns()
    {
        Load("T5_Scene");
        Camera camera = Find<Camera>("GradCam");
        Do("scroll 1", "drag 192 108");
        Engine.Frame();
        // One scroll step shrinks the orthographic size from 5 to 3.
        Assert.Equal(5 - 1 * 2, camera.orthographicSize);
        Assert.Equal(new Vector3(0.01f, 10, 0.01f), camera.transform.localPosition);
        // The camera returns on its own to size 5 and its starting position.
        WaitFor(() => camera.orthographicSize == 5, 5);
        Assert.Equal(new Vector3(0, 10, 0), camera.transform.localPosition);

        // Starting training undoes the zoom at once.
        Do("scroll 1", "click StartButton");
        Assert.Equal(5, camera.orthographicSize);
    }

    [Fact]
    public void BackgroundGridFollowsItsPattern()
    {
        Load("T5_Scene");
        Transform[] cells = Find("BackgroundGrid").transform.Cast<Transform>().ToArray();
        // A 9 × 9 grid of cells at whole-number x and z positions.
        Assert.Equal(81, cells.Length);
        // Gives the cell's material name, followed by its first child's material name when the
        // cell has a child.
        string Cell(int x, int z)
        {
            Transform c = cells.Single(t => t.localPosition == new Vector3(x, 0, z));
            string piece = c.childCount == 0 ? "" : " " + c.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial.name;
            return c.GetComponent<MeshRenderer>().sharedMaterial.name + piece;
        }
        Assert.Equal("M_Dark M_light", Cell(0, 0));
        Assert.Equal("M_Dark", Cell(4, -4));
        Assert.Equal("M_Dark pieceM_light", Cell(4, 0));
        Assert.Equal("M_Dark pieceM_Dark", Cell(0, 2));
        Assert.Equal("M_light", Cell(3, 3));
        Assert.Equal("M_Dark pieceM_light", Cell(-4, 2));
    }
}
