/*
 * Idle attract video. A timer builds up while no input is seen, and once it exceeds
 * _timeToWaitBeforePlayingVideo the media player opens and plays its configured file; any input
 * during playback stops the video and resets the timer. UI is disabled through a temporary game
 * flag when the player reports its Started event, and re-enabled in StopVideo.
 */
using RenderHeads.Media.AVProVideo;
using Rewired;
using System.Linq;
using UnityEngine;

public class PlayVideoWhenNoInput : MonoBehaviour
{
    public MediaPlayer _mp;
    public float _timeToWaitBeforePlayingVideo = 40;

    float _playerInactiveTimer = 0;
    bool _videoIsPlaying = false;

    void Awake()
    {
        _mp.Events.AddListener(OnVideoEvent);
    }

    void Update()
    {
        if (_playerInactiveTimer > _timeToWaitBeforePlayingVideo && !_videoIsPlaying)
        {
            _mp.OpenVideoFromFile(_mp.m_VideoLocation, _mp.m_VideoPath, true);
            _mp.Play();
            _videoIsPlaying = true;
        }
        // Input while idle only resets the timer; input while the video plays stops it, which also
        // resets the timer.
        if (IsPressingAnyButton() || Mathf.Abs(Input.GetAxis("Horizontal")) > 0.1f || Mathf.Abs(Input.GetAxis("Vertical")) > 0.1f)
        {
            if (_videoIsPlaying)
            {
                StopVideo();
            }
            else
            {
                _playerInactiveTimer = 0;
            }
        }
        // Added after any reset, so at the end of such a frame the timer holds one frame's delta
        // rather than 0.
        _playerInactiveTimer += Time.deltaTime;
    }

    public bool IsPressingAnyButton()
    {
        var pressedInput = false;
        foreach (var controller in ReInput.controllers.Joysticks)
        {
            var pollResults = controller.PollForAllAxes();

            if (controller.GetAnyButtonDown() || pollResults.Count() > 0)
            {
                pressedInput = true;
                break;
            }
        }

        var touch = Input.touchCount > 0;
        var keyboard = Input.anyKeyDown;
        var mouseDelta = Mathf.Abs(Input.GetAxis("Mouse X")) > 0.1f || Mathf.Abs(Input.GetAxis("Mouse Y")) > 0.1f;

        // Example: a mouse move of 0.2 on X counts as input, while 0.05 does not.
        return pressedInput || touch || keyboard || mouseDelta;
    }

    public void StopVideo()
    {
        GameUtil.RemoveTempFlag(GameFlag.TEMP_DISABLE_UI);
        _mp.CloseVideo();
        _videoIsPlaying = false;
        _playerInactiveTimer = 0;

    }

    public void OnVideoEvent(MediaPlayer mp, MediaPlayerEvent.EventType et, ErrorCode errorCode)
    {
        switch (et)
        {
            case MediaPlayerEvent.EventType.Started:
                GameUtil.AddTempFlag(GameFlag.TEMP_DISABLE_UI);
                break;
        }
    }
}
