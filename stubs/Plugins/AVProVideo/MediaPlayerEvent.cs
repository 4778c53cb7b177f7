// Stand-in for AVPro Video (RenderHeads.Media.AVProVideo): the player's event, its event types and error codes.
using System.Collections.Generic;
using UnityEngine.Events;

namespace RenderHeads.Media.AVProVideo
{
    public enum ErrorCode
    {
        None
    }

    /// <summary>
    /// Unlike AVPro's version, which is a UnityEvent, this is a plain listener list with no
    /// RemoveListener.
    /// </summary>
    public class MediaPlayerEvent
    {
        public enum EventType
        {
            Started,
            FinishedPlaying,
            Closing,
            Error,
            Stalled
        }

        readonly List<UnityAction<MediaPlayer, EventType, ErrorCode>> m_Listeners = new List<UnityAction<MediaPlayer, EventType, ErrorCode>>();

        public void AddListener(UnityAction<MediaPlayer, EventType, ErrorCode> call)
        {
            m_Listeners.Add(call);
        }

        internal void Invoke(MediaPlayer player, EventType type, ErrorCode code)
        {
            foreach (var call in m_Listeners.ToArray())
            {
                call(player, type, code);
            }
        }
    }
}
