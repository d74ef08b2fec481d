/*
 * Checks the NN scene's layered network and its node display, DataHandler's parsing of the
 * final_data rows, and NeuralNetwork's training and dropout, along with the TTS model names. The
 * scene test counts forward-pass output in the log that World captures, while the other tests
 * build the network objects directly.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static World;

public class NetworkTests
{
    [Fact]
    public void LayeredForwardPassAndNodeLayout()
    {
        Load("NN_Scene");
        NN_Script script = Find<NN_Script>("NN_Script");
        // Sizes of the first weight rows show how many inputs each layer takes: 9 board values,
        // then the 16 and 8 outputs of the layers before.
        Assert.Equal(new[] { 16, 8, 4 }, script.NetworkOfNeurons.Select(l => l.NoOfNeurons));
        Assert.Equal(new[] { 9, 16, 8 }, script.NetworkOfNeurons.Select(l => l.NeuronsWeights[0][0].Count));
        Assert.Equal(new[] { Activation.Relu, Activation.Relu, Activation.Sigmoid }, script.NetworkOfNeurons.Select(l => l.ActivationFn));
        Assert.All(script.NetworkOfNeurons.SelectMany(l => l.NeuronsWeights[0].SelectMany(w => w).Concat(l.NeuronsBiases[0])), w => Assert.InRange(w, -0.5, 0.5));
        // Two epochs of configs 0 to 4, the second with the weights that the first left.
        Assert.Equal(new[] { "0", "1", "2", "3", "4", "0", "1", "2", "3", "4" }, Regex.Matches(Log, @"^(\d) : [0-3]$", RegexOptions.Multiline).Select(m => m.Groups[1].Value));
        // Two epochs times five configs times 16 + 8 + 4 = 28 neurons.
        Assert.Equal(2 * 5 * 28, Regex.Matches(Log, "Output of neuron no").Count);

        Transform[] layers = Find("Displaypanel").transform.Cast<Transform>().ToArray();
        Assert.Equal(new[] { "layer 1", "layer 2", "layer 3", "layer 4" }, layers.Select(l => l.name));
        // The display adds a first column for the 9 inputs in front of the three neuron layers.
        Assert.Equal(new[] { 9, 16, 8, 4 }, layers.Select(l => l.childCount));
        foreach (Transform layer in layers)
        {
            float[] z = layer.Cast<Transform>().Select(n => n.localPosition.z).ToArray();
            Assert.Equal(0, z.Sum(), 3);
            // Nodes are centred on z = 0 with a spacing of 1, so four nodes sit at -1.5, -0.5, 0.5
            // and 1.5.
            Assert.All(z.Skip(1).Zip(z, (a, b) => b - a), gap => Assert.Equal(1, gap, 3));
            Assert.Single(layer.Cast<Transform>().Select(n => n.localPosition.x).Distinct());
        }
        Assert.Equal(3, layers[1].GetChild(0).localPosition.x - layers[0].GetChild(0).localPosition.x, 3);

        Do("scroll 0.5");
        // Scrolling by 0.5 is expected to move the camera to y = 25.
        Assert.Equal(20 + 0.5f * 10, Camera.main.transform.position.y);
    }

    [Fact]
    public void DatasetRowsBecomeNineValuesAndAOneHotLabel()
    {
        string[] rows = Resources.Load<TextAsset>("final_data").text.Split('\n', System.StringSplitOptions.RemoveEmptyEntries);
        (int size, double[][] configs, double[][] labels) = new GameObject("data").AddComponent<DataHandler>().ReadFromNewFile();
        Assert.Equal(rows.Length, size);
        string[] names = { "dontknow", "surewin", "suretie", "sureloss" };
        for (int i = 0; i < size; i++)
        {
            string[] fields = rows[i].Split(',');
            Assert.Equal(fields.Take(9).Select(double.Parse), configs[i]);
            // The label in field 9 becomes one-hot over the four names in their listed order, so
            // "surewin" gives 0, 1, 0, 0.
            Assert.Equal(names.Select(n => n == fields[9] ? 1.0 : 0.0), labels[i]);
        }
    }

    [Fact]
    public void NeuralNetworkLearnsATarget()
    {
        NeuralNetwork network = new NeuralNetwork(new[] { 2, 16, 2 }, 0.1, 0, null);
        double[][] inputs = { new[] { 1, 0.5 }, new[] { 0.5, 1 } };
        double[][] targets = { new[] { 1.0, 0 }, new[] { 0, 1.0 } };
        double before = network.ComputeLoss(inputs, targets);
        // After 600 batches the loss must fall below both its starting value and 0.2.
        for (int i = 0; i < 600; i++)
            network.TrainBatch(inputs, targets);
        // The loss forwards each sample for its own target.
        Assert.True(network.ComputeLoss(inputs, targets) < System.Math.Min(before, 0.2));
        network.Forward(inputs[0]);
        // After a forward pass of the first input, the output layer reads about 1 and 0 to one
        // decimal place, matching its target.
        Assert.Equal(1, network.GetNeuronValue(2, 0), 1);
        Assert.Equal(0, network.GetNeuronValue(2, 1), 1);
    }

    [Fact]
    public void DroppedHiddenNeuronsOutputZeroAndKeepTheirWeights()
    {
        // With a third argument of 1, every hidden neuron reads zero after a training step, and
        // the weights into them from input 0 stay unchanged.
        NeuralNetwork network = new NeuralNetwork(new[] { 2, 4, 2 }, 0.1, 1, null);
        double[] weights = Enumerable.Range(0, 4).Select(j => network.GetWeight(0, j, 0)).ToArray();
        network.TrainBatch(new[] { new[] { 1, 0.5 } }, new[] { new[] { 1.0, 0 } });
        Assert.All(Enumerable.Range(0, 4), j => Assert.Equal(0, network.GetNeuronValue(1, j)));
        Assert.Equal(weights, Enumerable.Range(0, 4).Select(j => network.GetWeight(0, j, 0)));
    }

    [Fact]
    public void TtsModelsNameTheirService()
    {
        Assert.Equal("tts-1", TTSModel.TTS_1.EnumToString());
        Assert.Equal("tts-1-hd", TTSModel.TTS_1_HD.EnumToString());
    }
}
