/*
 * Builds the scene for the layered network: a node prefab, a camera 20 units up, and one object
 * that carries NN_Script, Network_Gen and DataHandler, with 9 inputs, hidden layers of 16 and 8,
 * and 4 outputs.
 */
using UnityEngine;
using static Ui;

/// <summary>
/// The layered network's scene, wired as the inspector wires it.
/// </summary>
public static class NnScene
{
    public static void Build()
    {
        GameObject node = Engine.Prefab("NodeObj");
        node.AddComponent<RectTransform>();
        node.AddComponent<MeshRenderer>();

        GameObject camera = new GameObject("MainCamera");
        camera.transform.localPosition = new Vector3(0, 20, 0);
        camera.AddComponent<Camera>();

        GameObject network = new GameObject("NN_Script");
        NN_Script script = network.AddComponent<NN_Script>();
        Network_Gen gen = network.AddComponent<Network_Gen>();
        DataHandler data = network.AddComponent<DataHandler>();
        script.Input_Dim = 9;
        script.HiddenLayers = new[] { 16, 8 };
        script.Output_Dim = 4;
        script.EpochValue = 2;
        script.hiddenLayerActivation = Activation.Relu;
        script.outputLayerActivation = Activation.Sigmoid;
        script.OutputLayerSoftmaxing = true;
        Wire(script, "data", data, "cs", Asset<ComputeShader>("NeuronSum"));
        // LayerSizes repeats Input_Dim, HiddenLayers and Output_Dim in order, so a change to the
        // network's shape must be made in both places.
        Wire(gen, "LayerSizes", new[] { 9, 16, 8, 4 }, "GapBetweenNodes", 1f, "GapBetweenLayers", 3f, "NodeObj", node,
            "Displaypanel", Make("Displaypanel").transform, "multiplier", 10f);
    }
}
