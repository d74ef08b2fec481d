// Stand-in for the app's servers: one small HTTP server on 127.0.0.1 that trains for real (a small
// working replacement of the training server), and a plain stand-in for the chat and game servers.
// Not those servers. Once started, every HttpClient request in this process goes to it as its proxy,
// so nothing the scripts send leaves this machine.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

public static class StandInServer
{
    static readonly ConcurrentDictionary<string, TrainingRun> runs = new ConcurrentDictionary<string, TrainingRun>();
    static string url;

    /// <summary>
    /// Starts the server once, on a free port, routes HttpClient's requests through it, and
    /// returns its address.
    /// </summary>
    public static string Start()
    {
        if (url != null)
            return url;
        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        WebApplication app = builder.Build();

        app.MapGet("/startTraining", (HttpRequest r) =>
        {
            TrainingRun run = new TrainingRun(Number(r, "epochs"), Number(r, "batchSize"), Number(r, "learningRate"), Number(r, "dropoutProbability"),
                Number(r, "weight1"), Number(r, "weight2"), Number(r, "surfaceRange"), Number(r, "resolution"));
            string uuid = Guid.NewGuid().ToString();
            runs[uuid] = run;
            return Results.Text(JsonSerializer.Serialize(new { uuid }), "application/json");
        });
        app.MapGet("/trainingLogs", (string uuid, int epoch) =>
        {
            if (!runs.TryGetValue(uuid ?? "", out TrainingRun run))
                return Results.NotFound("No training run " + uuid);
            lock (run)
                return Results.Text(run.Log(uuid, epoch), "application/json");
        });
        app.MapGet("/stopTraining", (string uuid) =>
            runs.TryRemove(uuid ?? "", out _) ? Results.Text($"Stopped training run {uuid}\n") : Results.NotFound("No training run " + uuid));
        app.MapPost("/chat/", async (HttpRequest r) =>
        {
            using JsonDocument request = await JsonDocument.ParseAsync(r.Body);
            string prompt = request.RootElement.GetProperty("messages").EnumerateArray()
                .Last(m => m.GetProperty("role").GetString() == "user").GetProperty("content").GetString();
            // The question is the prompt's last sentence that ends in a question mark.
            string question = prompt.Contains('?') ? prompt[..prompt.LastIndexOf('?')] : prompt;
            question = question[(question.LastIndexOf(". ") + 1)..].Trim();
            return Results.Json(new { response = $"You asked: {question}? A plain stand-in has no answer of its own." });
        });
        app.MapGet("/tictactoe/getNextMove", (string board) =>
        {
            int square = Array.IndexOf(board.Split(','), "0");
            return square < 0 ? Results.BadRequest("The board is full") : Results.Text($"{{\"move\":{square + 1}}}\n", "application/json");
        });

        app.StartAsync().GetAwaiter().GetResult();
        url = app.Urls.First();
        HttpClient.DefaultProxy = new WebProxy(url);
        return url;
    }

    static double Number(HttpRequest request, string name) => double.Parse(request.Query[name], System.Globalization.CultureInfo.InvariantCulture);
}

/// <summary>
/// One training run: a 9-16-4 network (ReLU hidden layer, softmax output, cross-entropy) on
/// final_data, whose two considered weights are the output layer's first two links.
/// </summary>
class TrainingRun
{
    const int Inputs = 9, Hidden = 16, Outputs = 4;
    static readonly string[] Labels = { "dontknow", "surewin", "suretie", "sureloss" };
    static readonly (double[] x, int y)[] data = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Resources", "final_data.csv"))
        .Where(l => l.Trim() != "")
        .Select(l => l.Split(','))
        .Select(f => (f.Take(Inputs).Select(double.Parse).ToArray(), Math.Max(0, Array.IndexOf(Labels, f[^1].Trim().ToLower()))))
        .ToArray();

    readonly Random random = new Random();
    readonly double[][] w1 = new double[Hidden][], w2 = new double[Outputs][];
    readonly double[] b1 = new double[Hidden], b2 = new double[Outputs];
    readonly int batchSize;
    readonly double learningRate, dropout, surfaceRange, resolution;
    int epochsDone;

    public TrainingRun(double epochs, double batchSize, double learningRate, double dropout, double weight1, double weight2, double surfaceRange, double resolution)
    {
        this.batchSize = Math.Max(1, (int)batchSize);
        this.learningRate = learningRate;
        this.dropout = dropout;
        this.surfaceRange = surfaceRange;
        this.resolution = resolution;
        for (int j = 0; j < Hidden; j++)
            w1[j] = Enumerable.Range(0, Inputs).Select(_ => random.NextDouble() - 0.5).ToArray();
        for (int j = 0; j < Outputs; j++)
            w2[j] = Enumerable.Range(0, Hidden).Select(_ => random.NextDouble() - 0.5).ToArray();
        w2[0][0] = weight1;
        w2[0][1] = weight2;
    }

    /// <summary>
    /// Trains up to the epoch, and answers the output layer's weights, the mean loss, the
    /// considered weights and the loss surface over them, row by row.
    /// </summary>
    public string Log(string uuid, int epoch)
    {
        for (; epochsDone < epoch; epochsDone++)
            TrainEpoch();
        double[][] hidden = data.Select(d => HiddenLayer(d.x, null)).ToArray();
        int steps = (int)Math.Round(2 * surfaceRange / resolution) + 1;
        float[] weight1 = new float[steps * steps], weight2 = new float[steps * steps], loss = new float[steps * steps];
        double keep1 = w2[0][0], keep2 = w2[0][1];
        for (int i = 0; i < steps * steps; i++)
        {
            w2[0][0] = weight1[i] = (float)(-surfaceRange + i / steps * resolution);
            w2[0][1] = weight2[i] = (float)(-surfaceRange + i % steps * resolution);
            loss[i] = (float)MeanLoss(hidden);
        }
        w2[0][0] = keep1;
        w2[0][1] = keep2;
        return JsonSerializer.Serialize(new
        {
            uuid,
            epoch = epoch.ToString(),
            weights = w2.SelectMany(w => w).Select(w => (float)w).ToArray(),
            trainingLoss = MeanLoss(hidden),
            consideredWeights = new[] { (float)keep1, (float)keep2 },
            weight1,
            weight2,
            loss,
        });
    }

    double[] HiddenLayer(double[] x, bool[] dropped)
    {
        double[] h = new double[Hidden];
        for (int j = 0; j < Hidden; j++)
            if (dropped == null || !dropped[j])
                h[j] = Math.Max(0, b1[j] + w1[j].Select((w, k) => w * x[k]).Sum()) / (dropped == null ? 1 : 1 - dropout);
        return h;
    }

    double[] Softmax(double[] h)
    {
        double[] z = w2.Select((w, j) => b2[j] + w.Select((v, k) => v * h[k]).Sum()).ToArray();
        double max = z.Max();
        double sum = z.Sum(v => Math.Exp(v - max));
        return z.Select(v => Math.Exp(v - max) / sum).ToArray();
    }

    double MeanLoss(double[][] hidden) => hidden.Select((h, i) => -Math.Log(Math.Max(Softmax(h)[data[i].y], 1e-12))).Average();

    /// <summary>
    /// Shuffled mini-batches, dropout on the hidden layer, gradient descent on the batch's mean loss.
    /// </summary>
    void TrainEpoch()
    {
        int[] order = Enumerable.Range(0, data.Length).OrderBy(_ => random.Next()).ToArray();
        foreach (int[] batch in order.Chunk(batchSize))
        {
            double[][] gw1 = w1.Select(w => new double[Inputs]).ToArray(), gw2 = w2.Select(w => new double[Hidden]).ToArray();
            double[] gb1 = new double[Hidden], gb2 = new double[Outputs];
            foreach (int n in batch)
            {
                bool[] dropped = Enumerable.Range(0, Hidden).Select(_ => random.NextDouble() < dropout).ToArray();
                double[] h = HiddenLayer(data[n].x, dropped);
                double[] p = Softmax(h);
                p[data[n].y] -= 1;
                for (int j = 0; j < Outputs; j++)
                {
                    gb2[j] += p[j];
                    for (int k = 0; k < Hidden; k++)
                        gw2[j][k] += p[j] * h[k];
                }
                for (int k = 0; k < Hidden; k++)
                {
                    if (h[k] <= 0)
                        continue;
                    double back = Enumerable.Range(0, Outputs).Sum(j => p[j] * w2[j][k]) / (1 - dropout);
                    gb1[k] += back;
                    for (int i = 0; i < Inputs; i++)
                        gw1[k][i] += back * data[n].x[i];
                }
            }
            double step = learningRate / batch.Length;
            for (int j = 0; j < Outputs; j++)
            {
                b2[j] -= step * gb2[j];
                for (int k = 0; k < Hidden; k++)
                    w2[j][k] -= step * gw2[j][k];
            }
            for (int k = 0; k < Hidden; k++)
            {
                b1[k] -= step * gb1[k];
                for (int i = 0; i < Inputs; i++)
                    w1[k][i] -= step * gw1[k][i];
            }
        }
    }
}
