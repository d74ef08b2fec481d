using UnityEngine;
using com.studios.taprobana;
using TTS;
using TMPro;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;


public static class TTSModelExtensions
{
    // Custom extension method to convert enum to string
    public static string EnumToString(this TTSModel model)
    {
        // Maps the enum to the service's model identifier. Unknown values are logged and fall back
        // to tts-1 instead of throwing.
        switch (model)
        {
            case TTSModel.TTS_1:
                return "tts-1"; // Return the correct string value
            case TTSModel.TTS_1_HD:
                return "tts-1-hd"; // Return the correct string value
            default:
                Debug.Log(model + " is not a valid TTSModel.");
                return "tts-1";
        }
    }
}
