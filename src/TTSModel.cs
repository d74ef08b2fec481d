/// <summary>
/// Names two model choices as enum values: TTS_1 and TTS_1_HD.
/// </summary>
public enum TTSModel { TTS_1, TTS_1_HD };
