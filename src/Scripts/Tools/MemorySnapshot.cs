/*
 * In memory-log mode, records snapshots of the loaded scene names, profiler memory totals in
 * megabytes and frame-rate figures, and writes them to a file when disabled. Update measures
 * frames per second over windows of more than 10 seconds. OnEnable hooks level and scene events
 * and takes the first snapshot. Later snapshots come when a level becomes ready, or on additive
 * scene loads and scene unloads while a level is active. OnDisable serializes every snapshot and
 * unhooks the events.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.EventSystems;

/// <summary>
/// One snapshot. The constructor stamps it with local time formatted as day/month/year -
/// hour:minute:second.
/// </summary>
[Serializable]
public class MemorySnapshotInfo
{
    [SerializeField]
    public string timeAndDate;
    [SerializeField]
    public long totalAllocatedMemory;
    [SerializeField]
    public long totalReservedMemory;
    [SerializeField]
    public long totalReservedUnusedMemory;
    [SerializeField]
    public float time;
    [SerializeField]
    public float currentFps;
    [SerializeField]
    public float averageFps;
    [SerializeField]
    public List<string> scenesLoaded = new List<string>();

    public MemorySnapshotInfo()
    {
        timeAndDate = System.DateTime.Now.ToString("dd/MM/yyyy - HH:mm:ss");
        scenesLoaded = new List<string>();
    }
}

public class MemorySnapshot : MonoBehaviour
{
    private List<MemorySnapshotInfo> _memorySnapshotInfos = new List<MemorySnapshotInfo>();
    /// <summary>
    /// True between LevelReady and LeavingLevel; it gates the scene-event snapshots.
    /// </summary>
    private bool _levelLoaded = false;
    private float _updateInterval = 10.0f;
    private float _lastInterval;
    private float _frames;
    private float _framesAverageTick;
    private float _framesAverage;
    private float _averageFps;
    private float _fps;
    private float _ms;

    private const string FILE_PATH = "/MemorySnapshot.txt";

    private void OnEnable()
    {
        if(PlatformManager.Instance.isMemoryLogMode)
        {
            Profiler.enabled = true;
            _lastInterval = Time.realtimeSinceStartup;
            _frames = 0.0f; 
            _framesAverage = 0.0f;
            // Without a LevelTransitioner the profiler stays on, but no events are hooked and no
            // initial snapshot is taken.
            if(LevelTransitioner.GetInstance() == null)
            {
                return;
            }
            LevelTransitioner.GetInstance().LeavingLevel += OnLeaveLevel;
            LevelTransitioner.GetInstance().LevelReady += OnLevelLoaded;
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += SceneLoaded;
            UnityEngine.SceneManagement.SceneManager.sceneUnloaded += SceneUnloaded;
            OnLevelLoaded();
        }
    }

    private void WriteInfoToFile()
    {
        // Each write replaces the file with every snapshot gathered since this component was
        // created, because the list is never cleared.
        var bytes = DataSerializer.Serialize(_memorySnapshotInfos);
        File.WriteAllBytes(Application.persistentDataPath + FILE_PATH, bytes);
    }

    private void OnDisable()
    {
        if(PlatformManager.Instance.isMemoryLogMode)
        {
            WriteInfoToFile();
            LevelTransitioner.GetInstance().LeavingLevel -= OnLeaveLevel;
            LevelTransitioner.GetInstance().LevelReady -= OnLevelLoaded;
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= SceneLoaded;
            UnityEngine.SceneManagement.SceneManager.sceneUnloaded -= SceneUnloaded;
            Profiler.enabled = false;
        }
    }

    void Update()
    {
        if(PlatformManager.Instance.isMemoryLogMode)
        {
            _frames++;
            float timeNow = Time.realtimeSinceStartup;

            // When a window ends, fps is frames divided by elapsed seconds. For example, 600
            // frames in 10.5 s gives about 57.1 fps and about 17.5 ms. _averageFps is the mean of
            // all finished windows.
            if (timeNow > _lastInterval + _updateInterval)
            {
                _fps = _frames / (timeNow - _lastInterval);
                // Max avoids dividing by zero when fps is 0.
                _ms = 1000.0f / Mathf.Max(_fps, 0.00001f);
                _framesAverageTick++;
                _framesAverage += _fps;
                _averageFps = _framesAverage / (float)_framesAverageTick;
                _frames = 0;
                _lastInterval = timeNow;
            }
        }
    }

    private void OnLevelLoaded()
    {
        _levelLoaded = true;
        SaveInfo();
    }

    private void OnLeaveLevel()
    {
        _levelLoaded = false;
    }

    private void SaveInfo()
    {
        MemorySnapshotInfo data = new MemorySnapshotInfo();
        for (int n = 0; n < UnityEngine.SceneManagement.SceneManager.sceneCount; n++)
        {
            data.scenesLoaded.Add(UnityEngine.SceneManagement.SceneManager.GetSceneAt(n).name);
        }

        // Memory figures stay 0 unless the profiler is enabled. Integer division by 1048576 turns
        // bytes into whole megabytes.
        if (Profiler.enabled)
        {
            data.totalAllocatedMemory = Profiler.GetTotalAllocatedMemoryLong() / 1048576;
            data.totalReservedMemory = Profiler.GetTotalReservedMemoryLong() / 1048576;
            data.totalReservedUnusedMemory = Profiler.GetTotalUnusedReservedMemoryLong() / 1048576;
        }

        // These come from the last finished window and are 0 until the first window ends.
        data.time = _ms;
        data.currentFps = _fps;
        data.averageFps = _averageFps;
        _memorySnapshotInfos.Add(data);
    }

    //When a new level is loaded.
    //Keep in mind that the "loadMode" should always be adittive. The game calls its own methods before the scene is deleted.
    //This should only be applied if you will be keeping the previous scene in "memory". 
    void SceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode loadMode)
    {
        if (_levelLoaded && loadMode == UnityEngine.SceneManagement.LoadSceneMode.Additive)
        {
            SaveInfo();
        }
    }

    //When a scene is unloaded - not called in the scenario mentioned above when the game is handling the loading flow.
    void SceneUnloaded(UnityEngine.SceneManagement.Scene scene)
    {
        if (_levelLoaded)
        {
            SaveInfo();
        }
    }
}
