// Stand-in for Unity's events, UI, TextMesh Pro, video, web request and scene modules: only what the
// app's scripts call, with Unity's behaviour where a script depends on it. It draws nothing. Not Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEventBase
    {
        internal List<Delegate> calls = new List<Delegate>();

        /// <summary>
        /// A copy whose listeners on copied objects call the copies instead.
        /// </summary>
        internal UnityEventBase Copy(Dictionary<Object, Object> map)
        {
            UnityEventBase copy = (UnityEventBase)MemberwiseClone();
            copy.calls = calls.Select(d => d.Target is Object o && map.TryGetValue(o, out Object c) ? Delegate.CreateDelegate(d.GetType(), c, d.Method) : d).ToList();
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() => calls.Cast<UnityAction>().ToList().ForEach(c => c());
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void Invoke(T0 arg0) => calls.Cast<UnityAction<T0>>().ToList().ForEach(c => c(arg0));
    }
}

namespace UnityEngine.UI
{
    public class Selectable : Behaviour
    {
        static Selectable selection;

        public bool interactable { get; set; } = true;

        /// <summary>
        /// As Unity's event system does, the selection moves here and what had it is deselected.
        /// </summary>
        internal void TakeSelection()
        {
            if (selection != null && selection != this)
                selection.OnDeselect();
            selection = this;
        }

        internal virtual void OnDeselect() { }
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; private set; } = new UnityEvent();

        /// <summary>
        /// The player's click: as in Unity, only an active, interactable button raises onClick.
        /// </summary>
        public void Click()
        {
            TakeSelection();
            if (interactable && gameObject.activeInHierarchy)
                onClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        float current;

        public UnityEvent<float> onValueChanged { get; private set; } = new UnityEvent<float>();
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1;

        /// <summary>
        /// Held within minValue..maxValue; a change raises onValueChanged.
        /// </summary>
        public float value
        {
            get => Math.Clamp(current, minValue, maxValue);
            set
            {
                float old = this.value;
                current = Math.Clamp(value, minValue, maxValue);
                if (current != old)
                    onValueChanged.Invoke(current);
            }
        }
    }

    public class Image : Behaviour
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
    }
}

namespace TMPro
{
    public class TMP_Text : Behaviour
    {
        public string text { get; set; } = "";
    }

    public class TMP_InputField : Selectable
    {
        public string text { get; set; } = "";
        public UnityEvent<string> onSelect { get; private set; } = new UnityEvent<string>();
        public UnityEvent<string> onDeselect { get; private set; } = new UnityEvent<string>();

        /// <summary>
        /// The player selects the field to type in it.
        /// </summary>
        public void Select()
        {
            TakeSelection();
            onSelect.Invoke(text);
        }

        internal override void OnDeselect() => onDeselect.Invoke(text);
    }
}

namespace UnityEngine.Video
{
    public class VideoClip : Object { }

    public class VideoPlayer : Behaviour
    {
        VideoClip currentClip;
        string currentUrl;

        public bool isPlaying { get; private set; }

        // As in Unity, a new source stops what plays.
        public VideoClip clip
        {
            get => currentClip;
            set
            {
                isPlaying &= value == currentClip;
                currentClip = value;
            }
        }

        public string url
        {
            get => currentUrl;
            set
            {
                isPlaying &= value == currentUrl;
                currentUrl = value;
            }
        }

        public void Play()
        {
            if (currentUrl != null && !File.Exists(currentUrl))
                Debug.LogError("VideoPlayer cannot play url : " + currentUrl);
            else
                isPlaying = true;
        }

        public void Stop() => isPlaying = false;
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    /// <summary>
    /// A real HTTP GET through HttpClient; its response is released once read, so Dispose has
    /// nothing left to release.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        static readonly HttpClient client = new HttpClient();
        readonly string url;

        UnityWebRequest(string url)
        {
            this.url = url;
        }

        public Result result { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation { task = Send() };

        public void Dispose() { }

        async Task Send()
        {
            try
            {
                using HttpResponseMessage response = await client.GetAsync(url).ConfigureAwait(false);
                downloadHandler.text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                error = response.IsSuccessStatusCode ? null : "HTTP/1.1 " + (int)response.StatusCode;
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>
        /// As in Unity, the scene changes at the end of the frame.
        /// </summary>
        public static void LoadScene(string sceneName) => Engine.LoadNext(sceneName);
    }
}
