/*
 * Defines a dense neural-network layer that keeps per-epoch snapshots of its weights and biases
 * and computes outputs one neuron at a time on the GPU. Alongside it is a MonoBehaviour that lays
 * out network nodes in a UI panel. Layer's constructor fills snapshot 0 with random values and
 * allocates one output row per data sample. ForwardInLayer picks a snapshot, runs the compute
 * kernel per neuron, adds the bias, applies the activation and writes into that sample's row,
 * which it returns. Network_Gen places columns of node objects from LayerSizes and moves the main
 * camera vertically with the scroll wheel.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Random = System.Random;

public class Layer
{
    [SerializeField] NN_Script NN_Script;

    // Activation Function and No of Neurons in Layer
    [HideInInspector] public Activation ActivationFn;
    [HideInInspector] public int NoOfNeurons;

    // Weights and Biases of All Neurons in Layer
    [HideInInspector] public List<List<List<double>>> NeuronsWeights;
    /// <summary>
    /// The outer index of both lists is the snapshot, then the neuron, then, for weights, the
    /// input. The constructor creates only snapshot 0.
    /// </summary>
    [HideInInspector] public List<List<double>> NeuronsBiases;

    // Final Output Value of All Neurons in Layer
    [HideInInspector] public double[][] outputVals;


    private ComputeShader shader;
    private int kernelID;
    private int InputLength;
    /// <summary>
    /// ForwardInLayer recreates and releases these buffers for every neuron, so they only ever hold
    /// the current neuron's data.
    /// </summary>
    private ComputeBuffer layerWeights;
    private ComputeBuffer layerInputs;
    private ComputeBuffer NeuronOutputs;

    /// <summary>
    /// _previousLayers sets how many weights each neuron receives, and dataSize sets how many
    /// output rows are kept.
    /// </summary>
    public Layer(Activation _actFn, int _NoOfNeurons, int _previousLayers, int epoch, int dataSize, ComputeShader _cs)
    {
        ActivationFn = _actFn;
        NoOfNeurons = _NoOfNeurons;
        NeuronsWeights = new List<List<List<double>>>();
        // Snapshot 0 must exist before InitiateLayer runs, because it appends into
        // NeuronsWeights[0] and NeuronsBiases[0].
        NeuronsWeights.Add(new List<List<double>>());
        NeuronsBiases = new List<List<double>>();
        NeuronsBiases.Add(new List<double>());
        shader = _cs;
        InitiateLayer(NoOfNeurons, _previousLayers, epoch, dataSize);
    }

    public void InitiateLayer(int NoOfNeurons, int previousLayersNeurons, int epoch, int dataSize) // Random initialiser of weights and biases
    {
        // Each neuron gets one weight per previous-layer neuron and one bias, both drawn uniformly
        // from the NN_Script ranges. The float bias widens to double when stored.
        for (int r = 0; r < NoOfNeurons; r++)
        {
            List<double> tempWeights = new List<double>();
            for (int c = 0; c < previousLayersNeurons; c++) // For One Neuron
            {
                tempWeights.Add(UnityEngine.Random.Range(NN_Script.MinWeight, NN_Script.MaxWeight));
            }
            float tempBias = UnityEngine.Random.Range(NN_Script.MinBias, NN_Script.MaxBias);
            NeuronsWeights[0].Add(tempWeights);
            NeuronsBiases[0].Add(tempBias);
        }
        outputVals = new double[dataSize][];
        // Rows are independent, so they are allocated in parallel. Each row holds one output per
        // neuron for one sample.
        Parallel.For(0, dataSize, i =>
        {
            double[] newArray = new double[NoOfNeurons];
            outputVals[i] = newArray;
        });
      
    }

    /// <summary>
    /// Uses the weights stored for the given epoch, or the latest stored before it; a single compute
    /// dispatch per neuron sums input times weight.
    /// </summary>
    public double[] ForwardInLayer(int epoch, int dataIndex, double[] InputValues, Activation actFn) // Forwards input value through all neurons of current layer to give output
    {
        kernelID = shader.FindKernel("CSMain");
        // An epoch later than any stored snapshot falls back to the last one. With only snapshot 0
        // stored, epoch 5 becomes Math.Min(5, 0) = 0.
        epoch = Math.Min(epoch, NeuronsWeights.Count - 1);
        List<List<double>> weights = NeuronsWeights[epoch];
        for(int i = 0;i < weights.Count; i++)
        {// Each Neuron essentially has weights the same size of InputValues
            double totalOut = 0;
            layerInputs = new ComputeBuffer(InputValues.Length, sizeof(double));
            layerWeights = new ComputeBuffer(weights[i].Count, sizeof(double));
            NeuronOutputs = new ComputeBuffer(1, sizeof(float));
            layerInputs.SetData(InputValues);
            layerWeights.SetData(weights[i]);
            shader.SetBuffer(kernelID, "LayerInputs", layerInputs);
            shader.SetBuffer(kernelID, "LayerWeights", layerWeights);
            shader.SetBuffer(kernelID, "NeuronOutputArray", NeuronOutputs);
            shader.SetInt("InputLength", InputValues.Length);
            // For example, 100 inputs give CeilToInt(1.5625) = 2 groups, so 128 threads cover
            // them, including a partial last group.
            int threadGroups = Mathf.CeilToInt(InputValues.Length / 64f); // 64 is numthreads(x)
            shader.Dispatch(kernelID, threadGroups, 1, 1);
            float[] sum = new float[1];
            // GetData blocks until the dispatch has finished, so the sum is available before the
            // bias is added.
            NeuronOutputs.GetData(sum);
            totalOut = sum[0];

            totalOut += NeuronsBiases[epoch][i]; // Bias is added once for each neuron
            // The activation comes from the actFn argument. Any value other than Relu or Sigmoid
            // leaves the biased sum unchanged.
            if (actFn == Activation.Relu)
            {
                outputVals[dataIndex][i] = ReLU(totalOut);
            }
            else if (actFn == Activation.Sigmoid)
            {
                outputVals[dataIndex][i] = Sigmoid(totalOut);
            }
            else
            {
                outputVals[dataIndex][i] = totalOut;
            }
            // Releasing each neuron's buffers before the next iteration keeps only one set alive
            // at a time.
            layerWeights.Release();
            layerInputs.Release();
            NeuronOutputs.Release();
            UnityEngine.Debug.Log("Output of neuron no. " + i + ": " + outputVals[dataIndex][i]);
        }

        // Returns the layer's own row for dataIndex. A later call with the same index overwrites
        // the array the caller already holds.
        return outputVals[dataIndex];

    }

    private double Sigmoid(double num) // Sigmoid / Logistic Activation Function
    {
        // For example, 0 gives 0.5. Large negative inputs approach 0 and large positive ones
        // approach 1.
        return (1) / (1 + Math.Exp(-(num)));
    }

    private double ReLU(double num) // Rectified Linear Unit Activation Function
    {
        // Negative sums become 0: -0.3 gives 0, while 0.7 stays 0.7.
        return Math.Max(0, num);
    }
}


/// <summary>
/// Lays out node objects under Displaypanel, with one child GameObject per layer, using LayerSizes
/// and the two gap settings.
/// </summary>
public class Network_Gen : MonoBehaviour
{
    private List<List<GameObject>> nodes = new List<List<GameObject>>();
    [Header("Hyper parameters")]
    private int numOfLayers;
    [SerializeField] int[] LayerSizes;
    [SerializeField][Range(0.0f, 100.0f)] private float GapBetweenNodes; 
    [SerializeField][Range(0.0f, 100.0f)] private float GapBetweenLayers;
    private Vector3 CursorPos;
    [SerializeField] private GameObject NodeObj;
    [SerializeField] private Transform Displaypanel;
    

    [SerializeField] private float multiplier;  
    private GameObject cam;

    void Start()
    {
        cam = Camera.main.gameObject;
    }

    private void Update()
    {
        float scrollInput = Input.GetAxis("Mouse ScrollWheel");
        // Scrolling moves the camera along world y by the scroll amount times multiplier.
        cam.transform.position += new Vector3(0, scrollInput * multiplier, 0);
    }
    /// <summary>
    /// Columns come from LayerSizes, and nodes gains one list per layer on each call.
    /// </summary>
    public void GenerateNetwork(List<Layer> network)
    {
        numOfLayers = LayerSizes.Length;

        // The cursor starts one gap left of the first column because each layer adds
        // GapBetweenLayers before placing nodes. For example, 3 layers with a gap of 10 start at
        // -20, so the columns land at -10, 0 and 10.
        CursorPos = new Vector3(-((numOfLayers - 1) * GapBetweenLayers / 2) - GapBetweenLayers, CursorPos.y, CursorPos.z);

        for (int i = 0; i < numOfLayers; i++)
        {
            nodes.Add(new List<GameObject>());

            GameObject layer = new GameObject("layer " + (i + 1).ToString());
            layer.transform.parent = Displaypanel;
            layer.AddComponent<RectTransform>();
            layer.GetComponent<RectTransform>().localPosition = Vector3.zero;

            // Starting z is set half a column and half a gap above centre so that, after stepping
            // down one gap before each node, the column is centred on zero.
            if (LayerSizes[i] % 2 == 0)
            {
                // For example, 4 nodes with a gap of 2 start at z = 2.5 * 2 = 5 and step down to
                // 3, 1, -1, -3. The y value is reset to 0 for every layer.
                CursorPos = new Vector3(CursorPos.x, 0, ((LayerSizes[i] / 2) + 0.5f) * GapBetweenNodes) + new Vector3(GapBetweenLayers, 0, 0);
            }
            else
            {
                // For an odd count, 3 nodes with a gap of 2 start at (1 + 1) * 2 = 4 and step down
                // to 2, 0, -2.
                CursorPos = new Vector3(CursorPos.x,0,((LayerSizes[i] / 2) + 1) * GapBetweenNodes) + new Vector3(GapBetweenLayers,0,0);
            }
            for (int j = 0; j < LayerSizes[i]; j++)
            {
                CursorPos = CursorPos + new Vector3(0, 0, -GapBetweenNodes);
                GameObject node = Instantiate(NodeObj, CursorPos, Quaternion.Euler(90, 0, 0), layer.transform);
                // The node is instantiated at CursorPos in world space. Its localPosition is then
                // set to the same vector, so the layout is relative to the layer object, which
                // sits at the panel origin.
                node.GetComponent<RectTransform>().localPosition = CursorPos;
                nodes[i].Add(node);
            }
        }
    }
    /// <summary>
    /// Only sets the cursor to a fixed start and adds one empty node list per layer. It places no
    /// objects.
    /// </summary>
    void GenNetwork()
    {
        numOfLayers = LayerSizes.Length;

        CursorPos = new Vector3(-2.7f, 0, 2.7f);

        for (int i = 0; i < numOfLayers; i++)
        {
            nodes.Add(new List<GameObject>());
        }
    }
}
