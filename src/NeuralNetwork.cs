using System;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Fully connected network with ReLU on every layer after the input and dropout on hidden layers
/// only; weights[l][j][k] joins neuron k of layer l to neuron j of layer l+1.
/// </summary>
public class NeuralNetwork
{
    private int[] layers; // Number of neurons in each layer
    private double[][] neurons; // Neuron values
    private double[][][] weights; // Weights between layers
    private double[][] biases; // Biases for each neuron in each layer

    private double[][] errors; // Error for each neuron

    private double learningRate; // Learning rate for gradient descent
    private double dropoutProbability; // Dropout probability
    private bool[][] dropoutMask; // Dropout mask for each layer

    private double MaxValue = 0.4;
    private double MinValue = -0.4;

    ComputeShader forwardShader;
    System.Random random;

    // Constructor
    public NeuralNetwork(int[] layerSizes, double learningRate, double dropoutProbability, ComputeShader forwardShader)
    {
        layers = layerSizes;
        this.learningRate = learningRate;
        this.dropoutProbability = dropoutProbability;
        InitializeNetwork();

        this.forwardShader = forwardShader;
    }

    // Initialize the neural network
    private void InitializeNetwork()
    {
        random = new System.Random();

        neurons = new double[layers.Length][];
        // There is one weight and bias set per gap between layers, so biases[l] belongs to layer
        // l+1.
        weights = new double[layers.Length - 1][][];
        biases = new double[layers.Length - 1][];
        errors = new double[layers.Length][];
        dropoutMask = new bool[layers.Length][];

        // Initialize neurons and dropout masks
        for (int i = 0; i < layers.Length; i++)
        {
            neurons[i] = new double[layers[i]];
            errors[i] = new double[layers[i]];
            dropoutMask[i] = new bool[layers[i]];
        }

        // Randomize weights and biases
        for (int i = 0; i < layers.Length - 1; i++)
        {
            weights[i] = new double[layers[i + 1]][];
            biases[i] = new double[layers[i + 1]];

            for (int j = 0; j < layers[i + 1]; j++)
            {
                weights[i][j] = new double[layers[i]];
                // Maps NextDouble's [0, 1) onto [MinValue, MaxValue); with ±0.4, a draw of 0.25
                // gives -0.2.
                biases[i][j] = random.NextDouble() * (MaxValue - MinValue) + MinValue;

                for (int k = 0; k < layers[i]; k++)
                {
                    weights[i][j][k] = random.NextDouble() * (MaxValue - MinValue) + MinValue;
                }
            }
        }
    }

    // Forward pass
    public void Forward(double[] inputs)
    {
        // Stores the caller's array itself, so the caller must keep its length equal to layers[0].
        neurons[0] = inputs;

        // Layers run in order because each one reads the previous layer's values; only the neurons
        // within a layer run in parallel.
        for (int layer = 1; layer < layers.Length; layer++)
            Parallel.For(0, layers[layer], (neuronIndex) =>
            {
                //Apply dropout to only hidden layers for backpropogation
                // The network's one generator, seeded once, is not thread-safe, so the neurons that
                // run in parallel take turns to draw from it.
                bool dropped;
                lock (random)
                    dropped = layer < layers.Length - 1 && random.NextDouble() < dropoutProbability;
                if (dropped)
                {
                    dropoutMask[layer][neuronIndex] = true;
                    neurons[layer][neuronIndex] = 0; // Dropped neuron
                    return;
                }

                dropoutMask[layer][neuronIndex] = false;
                double sum = biases[layer - 1][neuronIndex];

                for (int prevNeuron = 0; prevNeuron < layers[layer - 1]; prevNeuron++)
                {
                    sum += weights[layer - 1][neuronIndex][prevNeuron] * neurons[layer - 1][prevNeuron];
                }

                //Constraining the sum of the neurons
                sum = Math.Max(Math.Min(sum, 1000), -1000);

                neurons[layer][neuronIndex] = ReLU(sum); // Use ReLU activation
            });
    }

    // Backpropagation
    public void Backpropagate(double[] targets)
    {
        // Compute output layer errors
        int outputLayer = layers.Length - 1;

        for (int i = 0; i < layers[outputLayer]; i++)
        {
            // The output error is prediction minus target, used here without an activation
            // derivative.
            errors[outputLayer][i] = neurons[outputLayer][i] - targets[i];
        }

        // Propagate errors backward
        for (int layer = layers.Length - 2; layer >= 0; layer--)
        {
            //For each layer, go through all the neurons
            for (int neuronFromPreviousLayer = 0; neuronFromPreviousLayer < layers[layer]; neuronFromPreviousLayer++)
            {
                // dropoutMask for layer 0 is never set during Forward, so input neurons are only
                // skipped by a mask left from construction, which is all false.
                if (dropoutMask[layer][neuronFromPreviousLayer])
                {
                    errors[layer][neuronFromPreviousLayer] = 0; // Dropped neurons contribute no error
                    continue;
                }

                double error = 0;

                for (int currentNeuron = 0; currentNeuron < layers[layer + 1]; currentNeuron++)
                {
                    error += errors[layer + 1][currentNeuron] * weights[layer][currentNeuron][neuronFromPreviousLayer];
                }

                // Takes the derivative from the stored activation; for ReLU this equals the sign
                // test on the pre-activation value.
                errors[layer][neuronFromPreviousLayer] = error * ReLUDerivative(neurons[layer][neuronFromPreviousLayer]);
            }
        }

        // Update weights and biases
        for (int layer = 0; layer < layers.Length - 1; layer++)
        {
            //Update weights and Biases for all layers but input
            for (int neuron = 0; neuron < layers[layer + 1]; neuron++)
            {
                // Dropped neurons keep their bias and incoming weights for this sample.
                if (dropoutMask[layer + 1][neuron])
                    continue; // Skip updates for dropped neurons

                //Gradient descent value for biases for the next layer
                biases[layer][neuron] -= learningRate * errors[layer + 1][neuron];

                for (int neuronFromPreviousLayer = 0; neuronFromPreviousLayer < layers[layer]; neuronFromPreviousLayer++)
                {
                    //Gradient descent value for weights for the next layer
                    weights[layer][neuron][neuronFromPreviousLayer] -= learningRate *
                        errors[layer + 1][neuron] * neurons[layer][neuronFromPreviousLayer];
                }
            }
        }
    }

    // Train the network on a batch of data
    public void TrainBatch(double[][] batchInputs, double[][] batchLabels)
    {
        // Updates after every sample (stochastic descent), so sample order changes the result.
        for (int i = 0; i < batchInputs.Length; i++)
        {
            Forward(batchInputs[i]);
            Backpropagate(batchLabels[i]);
        }
    }

    //Calculate the cross-entropy cost, forwarding each input in turn
    public double ComputeLoss(double[][] inputs, double[][] targets)
    {
        double loss = 0.0;

        for (int i = 0; i < inputs.Length; i++)
        {
            Forward(inputs[i]);
            for (int t = 0; t < targets[i].Length; t++)
            {
                loss += -targets[i][t] * Math.Log(Math.Max(neurons[layers.Length - 1][t], 1e-3));
            }
        }

        Debug.Log(string.Format("---Loss: {0} ---", loss / inputs.Length));

        //Find the average loss
        return loss / inputs.Length;
    }

    public double GetWeight(int layer, int neuron, int weightIndex)
    {
        //Get the weight at the layer (, neuron, weight(s) of the neuron)
        return weights[layer][neuron][weightIndex];
    }

    public double GetNeuronValue(int layer, int neuronIndex)
    {
        return neurons[layer][neuronIndex];
    }

    // Activation function: ReLU
    private double ReLU(double value)
    {
        return Math.Max(0, value);
    }

    // Derivative of ReLU
    private double ReLUDerivative(double value)
    {
        return value > 0 ? 1 : 0;
    }
}
