/*
 * Sends a typed question as JSON to a chat HTTP endpoint, then shows the reply in a text box and
 * speaks it aloud. Pressing Return while isTyping is set calls OnChat. OnChat calls GetResponse,
 * which builds a prompt that includes the visualizer's current training settings. UpdateRequest
 * then adds the stored messages, and MakeAPICall posts the request body. Every frame, Update also
 * swaps the avatar video to the speaking clip while the speaker's audio source plays, and to the
 * floating clip otherwise.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using com.studios.taprobana;
using UnityEngine;
using TMPro;
using Meta.WitAi.TTS.Utilities;
using Newtonsoft.Json;
using UnityEngine.Video;
using System;

public class Chatman_Manager : MonoBehaviour
{
    private readonly Message systemMessage = new Message(Roles.SYSTEM, "");
    private readonly Stack<Message> chatHistory = new Stack<Message>(); //This is for storing conversation memory
    private readonly string apiUrl = "http://10.1.45.64/chat/"; // Local server API Url
    private readonly string APIkey = "YOUR_OPENAI_API_KEY"; // Local OpenAI key
    [SerializeField] TMP_InputField questionInputField; // Input question field
    [SerializeField] NeuralNetworkVisualizer nn; // reference to the NN visualizer
    [SerializeField] DataHandler data; // reference to the data handler
    [SerializeField] TMP_Text message; // textbox for streaming messages
    [SerializeField] TTSSpeaker _speaker;
    [SerializeField] VideoPlayer _vp;
    [SerializeField] AudioSource _speakerSource;
    [SerializeField] string role;
    [SerializeField] string knowledgeBase;
    [SerializeField] string MessagePostfix;
    [SerializeField] VideoClip floatingClipVideo;
    [SerializeField] VideoClip speakingClipVideo;
    ChatCompletionsApi chatCompletionsApi;
    private HttpClient httpClient;
    [HideInInspector] public bool isTyping = false;
    private string response;

    private void Awake()
    {
        chatCompletionsApi = new ChatCompletionsApi(APIkey);
        chatCompletionsApi.ConversationHistoryMemory = 5;
        chatCompletionsApi.SetSystemMessage("You are a neural networks teacher");
        httpClient = new HttpClient();
        // The Accept header is set once on the single client, so every later POST asks for JSON.
        httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        PlayTheVideo(floatingClipVideo);
        isTyping = false;
    }

    private void Update()
    {
        // The clip is reassigned every frame, so the video follows the audio source as soon as
        // speech starts or stops.
        if (_speakerSource.isPlaying) {
            PlayTheVideo(speakingClipVideo);
        }
        else {
            PlayTheVideo(floatingClipVideo);
        }
        if(Input.GetKeyDown(KeyCode.Return) && isTyping)
            OnChat();
    }

    public async Task<responseObject> GetResponse(string input) {
        // Prompting part here
        string rolePrompt = "Pretend to be " + role;
        // The network values are read when the call is made, so a change to batch size or learning
        // rate reaches the next question.
        string knowledgePrompt = "You only know about " + knowledgeBase + "We are training a neural network of 9 layers to be able to classify any game state of Tic Tac Toe into a sure win or a sure loss. " + "The batch size is " + nn.batchSize + ", total dataset size is " + nn.dataSize + ", with a dropout probability of " + nn.dropoutProbability + " and a learning rate of " + nn.learningRate + ". ";
        string postfix = " Answer only as a " + rolePrompt + ". " + MessagePostfix;
        // The final text is the role prompt, the knowledge prompt, the question with "?" appended,
        // and then the postfix that repeats the role and adds MessagePostfix.
        input = rolePrompt + ". " + knowledgePrompt + ". " + input + "? " + postfix;
        ChatCompletionsRequest request = new ChatCompletionsRequest();
        Message msgObj = new Message(Roles.USER, input);
        request.Model = "gpt-4o-mini";
        request.AddMessage(msgObj);
        request = UpdateRequest(request);
        var jsonData = JsonConvert.SerializeObject(request, Formatting.Indented);
        Debug.Log("message readied");
        Debug.Log(jsonData);
        // If the body lacks a response key, for example an error reply, the field stays null and
        // OnChat logs that nothing was received.
        responseObject parsedResponse = JsonConvert.DeserializeObject<responseObject>(await MakeAPICall(apiUrl, jsonData));
        return parsedResponse;
    }

    private async Task<string> MakeAPICall(string apiUrl, string jsonData) {
        var data = new StringContent(jsonData, Encoding.UTF8, "application/json"); // Setup data to be transferred to local server
        // The response object is disposed when the method exits, after its body has been read into
        // a string.
        using var response = await httpClient.PostAsync(apiUrl, data);             // Store HTTP response from local server
        var responseContent = await response.Content.ReadAsStringAsync();          // Read the json message from server
        if (!response.IsSuccessStatusCode) {                                        // If the request had an error
            ErrorInfo errorResponse = JsonConvert.DeserializeObject<ErrorInfo>(responseContent);
            Debug.Log(responseContent);
        }
        // The body is returned whether or not the status was a success, so callers must cope with
        // error JSON.
        return responseContent;
    }

    private ChatCompletionsRequest UpdateRequest(ChatCompletionsRequest request) {
        // History messages go after the user message. The system message, when it is added, is
        // placed at index 0 ahead of both.
        foreach (Message msg in chatHistory) {
            request.Messages.Add(msg);
        }
        if(systemMessage.Content != "") {
            request.Messages.Insert(0, systemMessage);
        }
        // An empty function list is replaced by null before the request is serialized.
        if (request.Functions.Count == 0) {
            request.Functions = null;
        }
        return request;
    }

    public async void OnChat() {
        // Get the message body from InputField
        string chatText = questionInputField.text;
        if (string.IsNullOrWhiteSpace(chatText)) {
            Debug.LogError("Chat text should not be null or whitespace!");
            return;
        }
        // The field is cleared before the await, so the user can type again while the reply is
        // pending.
        questionInputField.text = string.Empty;

        responseObject response = await GetResponse(chatText);

        // The null-conditional covers a null parse result as well as a missing response field.
        if (response?.response != null) {
            showMessage(response.response);
            speakMessage(response.response);
        }
        else {
            Debug.LogError("Didn't receive response.");
        }
    }

    public void showSomeText(string msg) {
        Debug.Log(msg);
    }

    void showMessage(string content) {
        message.text = content;
    }
    private void PlayTheVideo(VideoClip video) {
        _vp.clip = video;
        // Play is called only when playback has stopped, so reassigning the same clip every frame
        // does not restart it.
        if(!_vp.isPlaying)
            _vp.Play();
    }
    private void speakMessage(string content) {
        _speaker.Speak(content);
    }
    /// <summary>
    /// These set the flag that Update checks before Return can submit a question.
    /// </summary>
    public void YesTyping() {
        isTyping = true;
    }
    public void NoTyping() {
        isTyping = false;
    }
}
