/*
 * Tracks one ore melting as progress from 0 to 1, in a form Unity can serialize. The ore is stored
 * by name and looked up again through GameUtil.DataManager after loading. StartTransformation
 * launches a coroutine on the given host that feeds the game time elapsed since the last tick into
 * Simulate each frame. Simulate scales that time by timeScale and the ore's meltingRate.
 * StartProgress on its own resumes a restored transformation without raising
 * TransformationStarted.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class SmelterTransformation : ISerializationCallbackReceiver
{
    /// <summary>
    /// The events and runtime fields are not serialized, so a loaded copy starts with no handlers,
    /// no coroutine and no ore until OnAfterDeserialize.
    /// </summary>
    [field: NonSerialized] public event Action TransformationStarted;
    [field: NonSerialized] public event Action TransformationCompleted;
    [field: NonSerialized] public event Action TransformationCanceled;

    public float timeScale = 1.0f;

    [SerializeField] private string _oreName;
    [SerializeField] private float _progress;
    [SerializeField] private bool _started;
    [SerializeField] private bool _completed;
    [SerializeField] private bool _cancelled;
    [NonSerialized] private Coroutine _coroutine;
    [NonSerialized] private float _lastTick;
    [NonSerialized] private ItemData _ore;

    public ItemData ore { get { return _ore; } }
    public float progress { get { return _progress; } }
    public bool completed { get { return _completed; } }
    public bool cancelled { get { return _cancelled; } }
    public bool running { get { return _started && !_completed && !_cancelled; } }

    /// <summary>
    /// A null ore is accepted; Simulate then uses a rate of 1.
    /// </summary>
    public SmelterTransformation(ItemData ore)
    {
        _ore = ore;
        _oreName = ore != null ? ore.name : null;
    }

    public void StartTransformation(MonoBehaviour coroutineHost)
    {
        _started = true;
        StartProgress(coroutineHost);
        TransformationStarted?.Invoke();
    }

    public void StartProgress(MonoBehaviour coroutineHost)
    {
        _started = true;
        // The null check keeps a transformation to one coroutine. Completed or cancelled ones are
        // not restarted.
        if (_coroutine == null && running)
        {
            // Resetting the tick means time that passed while no coroutine ran is not counted.
            _lastTick = GameUtil.GetCurrentTime(TimeMode.GAME_TIME);
            _coroutine = coroutineHost.StartCoroutine(TransformationCoroutine());
        }
    }

    public void Cancel()
    {
        // The coroutine is not stopped here. It wakes once more, Simulate returns at once, and
        // then the loop exits.
        _cancelled = true;
        TransformationCanceled?.Invoke();
    }

    public void Simulate(float delta)
    {
        if (_completed || _cancelled)
        {
            return;
        }
        SmelterMinigameData data = ore != null ? ore.GetData<SmelterMinigameData>() : null;
        float rate = data != null ? data.meltingRate : 1f;
        // A step of 0.25 with timeScale 1 and rate 2 adds 0.5; progress is clamped at 1.
        _progress = Mathf.Clamp01(_progress + delta * timeScale * rate);
        if (_progress >= 1f)
        {
            // Later calls return early, so TransformationCompleted fires only once.
            _completed = true;
            TransformationCompleted?.Invoke();
        }
    }

    private IEnumerator TransformationCoroutine()
    {
        while (running)
        {
            yield return null;
            float now = GameUtil.GetCurrentTime(TimeMode.GAME_TIME);
            Simulate(now - _lastTick);
            _lastTick = now;
        }
        // Cleared when the loop ends, so the null check in StartProgress sees no live coroutine.
        _coroutine = null;
    }

    public void OnBeforeSerialize()
    {
        if (ore != null)
        {
            _oreName = ore.name;
        }
    }

    public void OnAfterDeserialize()
    {
        // If DataManager is not set when Unity deserializes, _ore stays null and Simulate falls
        // back to a rate of 1.
        if (GameUtil.DataManager != null && !string.IsNullOrEmpty(_oreName))
        {
            _ore = GameUtil.DataManager.GetItemData(_oreName);
        }
    }
}
