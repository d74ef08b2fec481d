using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;


/// <summary>
/// Trains a layered network from the inspector settings; each layer is built from the previous
/// layer's size, starting at Input_Dim and ending at Output_Dim.
/// </summary>
public class NN_Script : MonoBehaviour
{
    [Header("Range of Weights and Biases")]
    public static float MinWeight = -0.5f;
    public static float MaxWeight = 0.5f;
    [Header("Range of Biases")]
    public static float MinBias = -0.5f;
    public static float MaxBias = 0.5f;

    //Hyperparameters
    [Space]
    [Header("Hyperparameters")]
    public int Input_Dim;
    public int[] HiddenLayers;
    public int Output_Dim;

    public float LearningRate;
    public int EpochValue;
    public float TestSplit;

    //Activation function
    [Header("Activations")]
    public Activation hiddenLayerActivation;
    public Activation outputLayerActivation;

    public bool OutputLayerSoftmaxing;

    //Data; Training and Testing Configurations
    [Space]
    [Header("Data-related")]
    [SerializeField] private DataHandler data;
    [SerializeField] private ComputeShader cs;
    [HideInInspector] public List<Layer> NetworkOfNeurons;
    private double[][] configs;
    private double[][] labels;
    private int dataSize;
    private int currentEpoch; private int currentConfig;

    private Network_Gen ng;

    private void Awake()
    {
        ng = GetComponent<Network_Gen>();
        currentEpoch = 0; currentConfig = 0;
    }

    private void Start()
    {
        (dataSize, configs, labels) = data.ReadFromNewFile();
        InitialiseHiddenNeurons();
        ng.GenerateNetwork(NetworkOfNeurons);
    }

    /// <summary>
    /// Builds one Layer per entry of HiddenLayers plus one for the output, then starts training at
    /// once, so every field it reads must be set before it runs.
    /// </summary>
    private void InitialiseHiddenNeurons()
    {
        //The hidden layers parameter consists of the hidden layers and the output layer -> These are the neurons in each layer
        List<int> NeuronValues = new List<int>();
        NeuronValues.AddRange(HiddenLayers);
        NeuronValues.Add(Output_Dim);
        int[] NeuronValuesInLayers = NeuronValues.ToArray();

        NetworkOfNeurons = new List<Layer>();

        for (int currentLayerNum = 0; currentLayerNum < NeuronValuesInLayers.Length; currentLayerNum++)
        {
            Layer layer;

            // With no hidden layers the single layer takes this branch and uses the hidden
            // activation, not outputLayerActivation.
            if (currentLayerNum == 0)
                //First layer connects to the initial dim
                layer = new Layer(hiddenLayerActivation, NeuronValuesInLayers[currentLayerNum], Input_Dim, EpochValue, dataSize, cs);

            else if (currentLayerNum > 0 && currentLayerNum < NeuronValuesInLayers.Length - 1)
                //Hidden layer connections: previous neurons to current neurons
                layer = new Layer(hiddenLayerActivation, NeuronValuesInLayers[currentLayerNum], NeuronValuesInLayers[currentLayerNum - 1], EpochValue, dataSize, cs);

            else
                //Final layer connects to the output dim
                layer = new Layer(outputLayerActivation, NeuronValuesInLayers[currentLayerNum], NeuronValuesInLayers[currentLayerNum - 1], EpochValue, dataSize, cs);


            NetworkOfNeurons.Add(layer);
        }

        TrainNetwork();
    }

    private void TrainNetwork()
    {
        //For each run through (epoch), each data (configs) are passed through once
        currentEpoch = 0;

        while (currentEpoch < EpochValue)
        {
            // Runs configs 0 to 4 one after another on the main thread, the only thread that may
            // call Unity's API, the compute shader's included.
            for (int j = 0; j < 5; j++)
            {
                currentConfig = j;
                ForwardPropagation();
            }

            currentEpoch++;
        }
    }



    //Forward Propagation
    private void ForwardPropagation()
    {
        //outputNeuronValues holds the values after passing through the activation function
        //OutputValue holds the values after passing through the hidden layers -> Before the activation function
        double[] OutputValues = NetworkOfNeurons[0].ForwardInLayer(currentEpoch, currentConfig, configs[currentConfig], NetworkOfNeurons[0].ActivationFn);
        NetworkOfNeurons[0].outputVals[currentConfig] = OutputValues;

        for (int i = 1; i < NetworkOfNeurons.Count; i++)
        {
            OutputValues = NetworkOfNeurons[i].ForwardInLayer(currentEpoch, currentConfig, OutputValues, NetworkOfNeurons[i].ActivationFn);
            NetworkOfNeurons[i].outputVals[currentConfig] = OutputValues;
        }

        if (OutputLayerSoftmaxing)
            OutputValues = SoftmaxInLayer(OutputValues);

        // Logs every index that ties for the largest value, so equal outputs produce several
        // lines.
        for (int j = 0; j < OutputValues.Length; j++)
            if (OutputValues.Max() == OutputValues[j])
                Debug.Log(currentConfig.ToString() + " : " + j.ToString());
    }




    // Loss function: Cross-Entropy Loss
    private double LossFunction(double[] predicted, double[] actual)
    {
        //in CCE, loss function is: -summation(yi*log(yi^)) -> yi: actual value; yi^: predicted value

        int count = actual.Length;
        double actualPredictedVal = 0;

        // Binary cross-entropy averaged over the outputs; clamping keeps both logs finite when a
        // prediction is exactly 0 or 1.
        for (int i = 0; i < count; i++)
        {
            // To prevent taking log(0)
            double epsilon = 1e-10f;

            double pred = Math.Clamp(predicted[i], epsilon, 1 - epsilon);

            actualPredictedVal += actual[i] * Math.Log(pred) + (1 - actual[i]) * Math.Log(1 - pred);
        }

        return -1 * actualPredictedVal / actual.Length;
    }



    #region Activation Functions

    private double ReLUDerivative(double x)
    {
        return x > 0 ? 1 : 0;
    }

    /// <summary>
    /// Expects x to be a sigmoid output already, not the raw input; for an output of 0.5 this gives
    /// 0.25.
    /// </summary>
    private double SigmoidDerivative(double x)
    {
        return x * (1 - x);
    }
    #endregion

    #region Output Activation
    //Transform inputs into probability output -> for multi-classification tasks
    //Typically for the Output Layer
    private double[] SoftmaxInLayer(double[] array)
    {
        double maxVal = array.Max();
        double[] softMaxArray = new double[array.Length];

        double denominatorVal=0;

        foreach (double val in array)
        {
            denominatorVal += Math.Exp(val - maxVal);
        }

        // Writes over the input array and returns it, so the caller's array is changed;
        // softMaxArray is never filled.
        for (int i = 0; i < array.Length; i++)
        {
            array[i] = Math.Exp(array[i]-maxVal) / denominatorVal;
        }

        return array;
    }


    #endregion

    /// <summary>
    /// Returns an array one shorter than the input, so an empty input makes the new-array length
    /// negative and throws.
    /// </summary>
    private double[][] RemoveAt(double[][] array2d, int index)
    {
        //This part is to remove the results in the training and testing data.
        //new train_test_ splits for X, we have to get rid of the desired output or end results

        //original length -1, since we want to get rid of one
        double[][] tempResultArray = new double[array2d.Length - 1][];
        int OGArrayCount = 0; //original array is traversed

        for (; OGArrayCount < array2d.Length; OGArrayCount++)
        {
            if (OGArrayCount != index)
            tempResultArray[OGArrayCount < index ? OGArrayCount : OGArrayCount - 1] = array2d[OGArrayCount];
        }

        return tempResultArray;

    }

}
