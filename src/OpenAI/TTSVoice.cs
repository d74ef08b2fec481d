/*
 * Declares six named voice options, implicitly numbered zero through five in declaration order, so
 * reordering them changes their values.
 */
using UnityEngine;

namespace OpenAI
{
    public enum TTSVoice
    {
        Alloy,
        Echo,
        Fable,
        Onyx,
        Nova,
        Shimmer
    }
}
