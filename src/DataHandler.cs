/*
 * Loads training rows from a text resource and talks to a training server over HTTP using Unity
 * coroutines. StartConnection stores a session uuid, which GetData and StopTraining send as a
 * query parameter, so it has to complete first. GetData fills epochData and turns its parallel
 * weight and loss arrays into LossVertices points. ReadFromNewFile returns the row count,
 * nine-value configurations and four-slot one-hot labels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Vector3 = UnityEngine.Vector3;

public class DataHandler : MonoBehaviour
{
    [HideInInspector] public double[][] configsArray; // reference to the configs PER ROW 
    [HideInInspector] public double[][] LabelsArray; // reference to the array of the labels
    [HideInInspector] public string uuid;
    public epochObject epochData;
    [HideInInspector] public float[][][] weights;
    [HideInInspector] public float[][] biases;
    [HideInInspector] public Vector3[] LossVertices;

    /// <summary>
    /// These are cached by ReadFromNewFile, and PickARandomConfig reads them after reloading the
    /// file.
    /// </summary>
    string[] dataRows;
    int dataSize;

    public (int, double[][], double[][]) ReadFromNewFile() {
        TextAsset text_resource = Resources.Load<TextAsset>("final_data"); // Load text file
        // RemoveEmptyEntries drops the blank entry that a trailing newline would leave.
        dataRows = text_resource.text.Split('\n', StringSplitOptions.RemoveEmptyEntries); // Split into lines
        dataSize = dataRows.Length; // Get dataset size

        var returnSet = (dataSize,new double[dataSize][],new double[dataSize][]);
        for(int i = 0; i < dataSize; i++) {
            string[] splittedRows = dataRows[i].Split(','); // Split each row into properties
            // Only the first nine fields are parsed, and double.Parse throws on a non-numeric
            // field.
            returnSet.Item2[i] = Array.ConvertAll(splittedRows.Take(9).ToArray(), double.Parse); // Array of configurations
            // The label is the last field, lowercased and trimmed. For example, "SureWin\r"
            // becomes "surewin", which maps to {0,1,0,0}.
            returnSet.Item3[i] = classifyIntoFloat(splittedRows[splittedRows.Length-1].ToLower().Trim()); // Convert labels into floats
        }
        return returnSet;
    }

    public IEnumerator StartConnection(string uri) {
        // A uuid left from an earlier run must not pass for this handshake's.
        uuid = null;
        using UnityWebRequest uwr = UnityWebRequest.Get(uri);
        yield return uwr.SendWebRequest();
        // Only a connection error is caught here. Other failures reach the format check below.
        if (uwr.result == UnityWebRequest.Result.ConnectionError) {
            Debug.LogError("-- CONNECTION ERROR -- [ " + uwr.error + " ]");
        }
        else {
            // A body such as {"uuid": "abc"} has the letters uuid at index 2. Substring throws if
            // the body is shorter than six characters.
            if (uwr.downloadHandler.text.Substring(2, 4) == "uuid") {
               // Splitting {"uuid": "abc"} on quotes gives five pieces, and the second to last
               // piece, "abc", is the uuid.
               uuid = uwr.downloadHandler.text.Split('\"')[uwr.downloadHandler.text.Split('\"').Length-2];
                Debug.Log("Connected... UUID: " + uuid);
            }
            else {
                Debug.LogError("-- MESSAGE FORMAT ERROR --");
            }
        }
    }

    public IEnumerator GetData(int epochNum) {
        using UnityWebRequest uwr = UnityWebRequest.Get($"http://10.1.45.64/trainingLogs?uuid={uuid}&epoch={epochNum}");
        yield return uwr.SendWebRequest();
        // Any result other than success stops the coroutine and leaves epochData and LossVertices
        // as they were.
        if (uwr.result != UnityWebRequest.Result.Success) {
            Debug.LogError("-- CONNECTION ERROR -- [ " + uwr.error + " ]");
            yield break;
        }
        else {
            if (uwr.downloadHandler.text.Substring(2, 4) == "uuid") {
                // JSON keys are matched to epochObject fields by name.
                epochData = JsonUtility.FromJson<epochObject>(uwr.downloadHandler.text);
            }
            else {
                Debug.LogError("-- MESSAGE FORMAT ERROR -- " + uwr.downloadHandler.text);
                yield break;
            }
            // The length of weight1 sets the point count, and loss and weight2 are read at the
            // same indexes, so they must be at least as long.
            int lossCount = epochData.weight1.Length;
            var lossVertices = new List<Vector3>();
            
            for (int i = 0; i < lossCount; i++) {
                // Each point places weight1 on x, the loss on y and weight2 on z.
                lossVertices.Add(new Vector3(epochData.weight1[i], epochData.loss[i], epochData.weight2[i]));
            }
            LossVertices = lossVertices.ToArray();
        }

    }

    public IEnumerator StopTraining() {
        using UnityWebRequest uwr = UnityWebRequest.Get("http://10.1.45.64/stopTraining?uuid=" + uuid);
        yield return uwr.SendWebRequest();
        if (uwr.result == UnityWebRequest.Result.ConnectionError) {
            Debug.LogError("-- CONNECTION ERROR -- [ " + uwr.error + " ]");
        }
        else {
            Debug.Log("DONE: " + uwr.downloadHandler.text);
        }
    }

    public IEnumerator AskTheBotQuestion(string msg) {
        yield return null;
    }
    
    private string PickARandomConfig() {
        ReadFromNewFile();
        System.Random rnd = new System.Random();
        // The index comes from the upper half of the rows. With 10 rows it is 5 to 9.
        int randomIndex = rnd.Next(dataSize / 2, dataSize);
        return dataRows[randomIndex];
    }

    private double[] classifyIntoFloat(string label) {
        switch (label) {
            case "dontknow": return new double[] { 1, 0, 0, 0 };
            case "surewin": return new double[] { 0, 1, 0, 0 };
            case "suretie": return new double[] { 0, 0, 1, 0 };
            case "sureloss": return new double[] { 0, 0, 0, 1 };
        }
        // Any unrecognised label falls back to the same vector as dontknow.
        return new double[] { 1, 0, 0, 0 };
    }
}

public class epochObject
{
    public string uuid;
    public string epoch;
    public List<float> weights;
    public double trainingLoss;
    public float[] consideredWeights;
    public double FixedInputLoss;
    public float[] weight1;
    public float[] weight2;
    public float[] loss;
}
