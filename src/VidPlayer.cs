using System.IO;
using UnityEngine;
using UnityEngine.Video;

/// <summary>
/// Plays files from StreamingAssets on the VideoPlayer attached to the same GameObject.
/// </summary>
public class VidPlayer : MonoBehaviour
{
    
    private VideoPlayer videoPlayer;     // Video player found on this GameObject


    // Start is called before the first frame update
    void Start()
    {
        videoPlayer = GetComponent<VideoPlayer>();
    }

    // Function that takes the video name as the input parameter and then plays the video
    public void PlayVideo(string videoName)
    {
        // Does nothing if the GameObject has no VideoPlayer or Start has not yet run.
        if (videoPlayer)
        {
            string videoPath = Path.Combine(Application.streamingAssetsPath, videoName);
            Debug.Log(videoPath);
            videoPlayer.url = videoPath;
            videoPlayer.Play();
        }
    }

    public void StopVideo()
    {
        if (videoPlayer)
        {
            videoPlayer.Stop();
        }
    }

}
