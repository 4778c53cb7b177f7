// Stand-in for 2D Toolkit's sprite animation (tk2dSpriteAnimator, tk2dSpriteAnimation, tk2dSpriteAnimationClip,
// tk2dSpriteAnimationFrame): the animator steps its clip at the clip's fps each frame, sets the sprite of each
// frame, honours the wrap mode, and raises the frame events and completion.
using System;
using UnityEngine;

[Serializable]
public class tk2dSpriteAnimationFrame
{
    public tk2dSpriteCollectionData spriteCollection;
    public int spriteId;
    public bool triggerEvent;
    public string eventInfo = "";

    internal tk2dSpriteAnimationFrame Copy() => (tk2dSpriteAnimationFrame)MemberwiseClone();
}

[Serializable]
public class tk2dSpriteAnimationClip
{
    /// <summary>
    /// Lacks tk2d's RandomFrame and RandomLoop modes.
    /// </summary>
    public enum WrapMode
    {
        Loop,
        LoopSection,
        Once,
        PingPong,
        Single
    }

    public string name = "";
    public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];
    public float fps = 30f;
    public int loopStart;
    public WrapMode wrapMode = WrapMode.Loop;

    public tk2dSpriteAnimationClip()
    {
    }

    public tk2dSpriteAnimationClip(tk2dSpriteAnimationClip source)
    {
        name = source.name;
        fps = source.fps;
        loopStart = source.loopStart;
        wrapMode = source.wrapMode;
        frames = Array.ConvertAll(source.frames, f => f?.Copy());
    }

    internal int FrameAt(int tick)
    {
        int n = frames.Length;
        switch (wrapMode)
        {
            case WrapMode.LoopSection:
                int start = Mathf.Clamp(loopStart, 0, n - 1);
                return tick < start ? tick : start + (tick - start) % (n - start);
            case WrapMode.PingPong:
                int period = Math.Max(1, 2 * n - 2);
                int f = tick % period;
                return f < n ? f : period - f;
            case WrapMode.Once:
                return Math.Min(tick, n - 1);
            case WrapMode.Single:
                return 0;
            default:
                return tick % n;
        }
    }
}

public class tk2dSpriteAnimation : MonoBehaviour
{
    public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];

    public int GetClipIdByName(string name) => clips == null ? -1 : Array.FindIndex(clips, c => c != null && c.name == name);

    public tk2dSpriteAnimationClip GetClipByName(string name)
    {
        int id = GetClipIdByName(name);
        return id < 0 ? null : clips[id];
    }

    internal tk2dSpriteAnimationClip GetClipById(int id) => clips != null && id >= 0 && id < clips.Length ? clips[id] : null;
}

public class tk2dSpriteAnimator : MonoBehaviour
{
    [SerializeField] tk2dSpriteAnimation m_Library;
    [SerializeField] int m_DefaultClipId;
    public bool playAutomatically;

    tk2dBaseSprite m_Sprite;
    tk2dSpriteAnimationClip m_Clip;
    float m_ClipTime;
    float m_ClipFps;
    int m_Tick;
    int m_Frame;
    int m_PlayCount;
    bool m_Playing;
    bool m_Paused;

    public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;
    public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int, string> AnimationEventTriggered;
    public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> NewAnimationStarted;

    public tk2dSpriteAnimation Library
    {
        get => m_Library;
        set => m_Library = value;
    }

    public tk2dSpriteAnimationClip DefaultClip => GetClipById(m_DefaultClipId);

    public tk2dBaseSprite Sprite => m_Sprite != null ? m_Sprite : (m_Sprite = GetComponent<tk2dBaseSprite>());

    public tk2dSpriteAnimationClip CurrentClip => m_Clip;

    public int CurrentFrame => m_Frame;

    public bool Playing => m_Playing;

    public float ClipFps
    {
        get => m_ClipFps;
        set => m_ClipFps = value;
    }

    public float ClipTimeSeconds => m_ClipFps > 0f ? m_ClipTime / m_ClipFps : 0f;

    public tk2dSpriteAnimationClip GetClipByName(string name) => m_Library != null ? m_Library.GetClipByName(name) : null;

    public tk2dSpriteAnimationClip GetClipById(int id) => m_Library != null ? m_Library.GetClipById(id) : null;

    public bool IsPlaying(string name) => m_Playing && m_Clip != null && m_Clip.name == name;

    public bool IsPlaying(tk2dSpriteAnimationClip clip) => m_Playing && m_Clip != null && m_Clip == clip;

    public int GetClipIdByName(string name) => m_Library != null ? m_Library.GetClipIdByName(name) : -1;

    void Start()
    {
        if (playAutomatically && m_Clip == null)
        {
            Play(DefaultClip);
        }
    }

    public void Play() => Play(m_Clip ?? DefaultClip);

    public void Play(string name) => Play(GetClipByName(name));

    public void Play(tk2dSpriteAnimationClip clip)
    {
        if (clip != m_Clip || !m_Playing)
        {
            StartClip(clip, 0f);
        }
    }

    public void PlayFromFrame(int frame) => PlayFromFrame(m_Clip ?? DefaultClip, frame);

    public void PlayFromFrame(string name, int frame) => PlayFromFrame(GetClipByName(name), frame);

    public void PlayFromFrame(tk2dSpriteAnimationClip clip, int frame) => StartClip(clip, frame);

    public void PlayFrom(float clipStartTime)
    {
        tk2dSpriteAnimationClip clip = m_Clip ?? DefaultClip;
        StartClip(clip, clip != null ? clipStartTime * clip.fps : 0f);
    }

    public void Stop() => m_Playing = false;

    public void Pause() => m_Paused = true;

    public void Resume() => m_Paused = false;

    public void SetFrame(int frame)
    {
        if (m_Clip == null || m_Clip.frames.Length == 0)
        {
            return;
        }
        m_Tick = Mathf.Clamp(frame, 0, m_Clip.frames.Length - 1);
        m_ClipTime = m_Tick;
        ShowFrame(m_Clip.FrameAt(m_Tick));
    }

    void StartClip(tk2dSpriteAnimationClip clip, float clipTime)
    {
        if (clip == null || clip.frames.Length == 0)
        {
            return;
        }
        int version = ++m_PlayCount;
        m_Clip = clip;
        m_ClipFps = clip.fps;
        m_ClipTime = Mathf.Max(0f, clipTime);
        m_Tick = (int)m_ClipTime;
        m_Playing = true;
        m_Paused = false;
        NewAnimationStarted?.Invoke(this, clip);
        if (version != m_PlayCount)
        {
            return;
        }
        if (clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Once && m_Tick >= clip.frames.Length)
        {
            Complete();
            return;
        }
        ShowFrame(clip.FrameAt(m_Tick));
        if (version == m_PlayCount && clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Single)
        {
            m_Playing = false;
        }
    }

    void Update()
    {
        if (!m_Playing || m_Paused || m_Clip == null)
        {
            return;
        }
        m_ClipTime += Time.deltaTime * m_ClipFps;
        int target = (int)m_ClipTime;
        int version = m_PlayCount;
        while (m_Tick < target && m_Playing && version == m_PlayCount)
        {
            m_Tick++;
            if (m_Clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Once && m_Tick >= m_Clip.frames.Length)
            {
                Complete();
                return;
            }
            ShowFrame(m_Clip.FrameAt(m_Tick));
        }
    }

    void Complete()
    {
        m_Playing = false;
        m_Tick = m_Clip.frames.Length - 1;
        m_ClipTime = m_Tick;
        ShowFrame(m_Tick, false);
        AnimationCompleted?.Invoke(this, m_Clip);
    }

    void ShowFrame(int index, bool fireEvent = true)
    {
        m_Frame = index;
        tk2dSpriteAnimationFrame frame = m_Clip.frames[index];
        if (frame == null)
        {
            return;
        }
        if (Sprite != null)
        {
            Sprite.SetSprite(frame.spriteCollection, frame.spriteId);
        }
        if (fireEvent && frame.triggerEvent)
        {
            AnimationEventTriggered?.Invoke(this, m_Clip, index, frame.eventInfo);
        }
    }
}
