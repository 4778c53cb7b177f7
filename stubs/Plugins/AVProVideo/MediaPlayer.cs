// Stand-in for AVPro Video (RenderHeads.Media.AVProVideo.MediaPlayer): no video here; an opened video plays through at once
// when asked to play, firing Started then FinishedPlaying, and closing fires Closing.
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public class MediaPlayer : MonoBehaviour
    {
        public enum FileLocation
        {
            RelativeToStreamingAssetsFolder
        }

        public FileLocation m_VideoLocation = FileLocation.RelativeToStreamingAssetsFolder;
        public string m_VideoPath;

        readonly MediaPlayerEvent m_Events = new MediaPlayerEvent();
        bool m_Opened;

        public MediaPlayerEvent Events => m_Events;

        public bool VideoOpened => m_Opened;

        /// <summary>
        /// autoPlay is ignored here, so nothing plays until Play is called. AVPro Video instead
        /// starts playback by itself once the video is open and autoPlay is true.
        /// </summary>
        public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay = true)
        {
            CloseVideo();
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            m_VideoLocation = location;
            m_VideoPath = path;
            m_Opened = true;
            return true;
        }

        public void Play()
        {
            if (!m_Opened)
            {
                return;
            }
            m_Events.Invoke(this, MediaPlayerEvent.EventType.Started, ErrorCode.None);
            m_Events.Invoke(this, MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
        }

        public void CloseVideo()
        {
            if (!m_Opened)
            {
                return;
            }
            m_Opened = false;
            m_Events.Invoke(this, MediaPlayerEvent.EventType.Closing, ErrorCode.None);
        }
    }
}
