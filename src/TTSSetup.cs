/*
 * Component with two serialized strings, openAIKey and customText, and no methods.
 */
using TMPro;
using TTS;
using UnityEngine;
using com.studios.taprobana;


public class TTSSetup : MonoBehaviour
{
    [SerializeField] string openAIKey;
    [SerializeField] string customText;
    
}
