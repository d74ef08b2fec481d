// Stand-ins for the outside packages that the app's scripts call: the chat wrapper
// (com.studios.taprobana), the cloud speech service (Meta.WitAi.TTS.Utilities) and the TTS namespace.
// Called members only, written from their callers. Not those packages.
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace com.studios.taprobana
{
    public static class Roles
    {
        public const string SYSTEM = "system";
        public const string USER = "user";
    }

    public class Message
    {
        public Message(string role, string content)
        {
            Role = role;
            Content = content;
        }

        [JsonProperty("role")] public string Role { get; set; }
        [JsonProperty("content")] public string Content { get; set; }
    }

    public class ChatCompletionsRequest
    {
        [JsonProperty("model")] public string Model { get; set; }
        [JsonProperty("messages")] public List<Message> Messages { get; set; } = new List<Message>();
        [JsonProperty("functions", NullValueHandling = NullValueHandling.Ignore)] public List<object> Functions { get; set; } = new List<object>();

        public void AddMessage(Message message) => Messages.Add(message);
    }

    /// <summary>
    /// The error body of a failed chat request.
    /// </summary>
    public class ErrorInfo
    {
        public string error;
    }

    public class ChatCompletionsApi
    {
        readonly string apiKey;
        string systemMessage;

        public ChatCompletionsApi(string apiKey)
        {
            this.apiKey = apiKey;
        }

        public int ConversationHistoryMemory { get; set; }

        public void SetSystemMessage(string message) => systemMessage = message;
    }
}

namespace Meta.WitAi.TTS.Utilities
{
    /// <summary>
    /// A plain stand-in for the cloud speaker: it logs the text and keeps its object's AudioSource
    /// playing for a time that grows with the text.
    /// </summary>
    public class TTSSpeaker : MonoBehaviour
    {
        public void Speak(string text)
        {
            Debug.Log("Speaking: " + text);
            GetComponent<AudioSource>().playUntil = Engine.time + 1 + text.Length * 0.05f;
        }
    }
}

namespace TTS
{
    /// <summary>
    /// The scripts import the TTS namespace and use nothing from it; this type only lets it resolve.
    /// </summary>
    public static class Namespace { }
}
