/*
 * Plays a splash video from the streaming assets folder and reports the result through OnDone or
 * OnError. Awake hooks the player's events before Start opens the file; Start keeps the display
 * clear until the video opens, then plays it, and the event handler closes the video after it
 * finishes, errors or stalls.
 */
using RenderHeads.Media.AVProVideo;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;


public class SplashScreenVideo : MonoBehaviour
{
    public MediaPlayer _mp;
    public DisplayIMGUI _display;

    public UnityEvent OnDone;
    public UnityEvent OnError;

    private bool _videoIsPlaying = false;

    // Use this for initialization
    IEnumerator Start()
    {
        _display._color = Color.clear;

        if (_mp.OpenVideoFromFile(MediaPlayer.FileLocation.RelativeToStreamingAssetsFolder, _mp.m_VideoPath, true))
        {
            float startTime = Time.time;
            // Waits at most about one second of game time for the file to open before reporting an
            // error.
            while (!_mp.VideoOpened && Time.time - startTime < 1)
            {
                yield return null;
            }
            if (!_mp.VideoOpened)
            {
                OnError.Invoke();
            }
            else
            {
                // Starts playback
                _mp.Play();
                _display._color = Color.white;
            }
        }
        else
        {
            OnError.Invoke();
        }
    }

    private void Awake()
    {
        this._mp.Events.AddListener(new UnityAction<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode>(this.OnVideoEvent));
    }


    public void OnVideoEvent(MediaPlayer mp, MediaPlayerEvent.EventType et, ErrorCode errorCode)
    {
        if (et == MediaPlayerEvent.EventType.FinishedPlaying)
        {
            OnDone.Invoke();
        }

        if (et == MediaPlayerEvent.EventType.Error || et == MediaPlayerEvent.EventType.Stalled)
        {
            OnError.Invoke();
        }

        // Closing comes after the events are raised, so their listeners run while the video is
        // still open.
        if (et == MediaPlayerEvent.EventType.FinishedPlaying || et == MediaPlayerEvent.EventType.Error || et == MediaPlayerEvent.EventType.Stalled)
        {
            _mp.CloseVideo();
        }
    }
}
