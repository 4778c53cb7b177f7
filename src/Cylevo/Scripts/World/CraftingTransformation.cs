/*
 * Tracks a recipe's timed progress through its ordered stages and raises events as stages and the
 * whole transformation finish. Start runs a coroutine on a host MonoBehaviour that measures
 * elapsed game time each frame and feeds it to Simulate, until every stage has passed or the loop
 * sees the cancelled flag. While paused, the coroutine still moves its last tick forward, so
 * paused time is dropped rather than made up later. Serialization keeps the recipe only by name
 * and looks it up again through the global data manager on load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CraftingTransformation : ISerializationCallbackReceiver
{
    /// <summary>
    /// StageCompleted receives the index of the stage just finished; started fires from Start,
    /// canceled from Cancel, stage and completion from Simulate.
    /// </summary>
    public event Action TransformationStarted;
    public event Action<int> StageCompleted;
    public event Action TransformationCompleted;
    public event Action TransformationCanceled;

    public float timeScale = 1.0f;

    [SerializeField] private string _recipeDataName;
    private float _lastTick = 0;

    public RecipeKnowledge recipe { get; private set; }
    [SerializeField] private int _size;
    public int size {
        get {return _size;}
        set {_size = value;}
    }
    [SerializeField] private float _craftTimeModifier;
    public float craftTimeModifier {
        get { return _craftTimeModifier; }
        set { _craftTimeModifier = value; }
    }
    [SerializeField] private int _currentStage;
    public int currentStage {
        get { return _currentStage; }
        private set { _currentStage = value; }
    }
    [SerializeField] private float _totalElapsedTime;
    public float totalElapsedTime {
        get { return _totalElapsedTime; }
        private set { _totalElapsedTime = value; }
    }
    [SerializeField] private float _totalRequiredTime;
    public float totalRequiredTime {
        get { return _totalRequiredTime; }
        private set { _totalRequiredTime = value; }
    }
    [SerializeField] private float _stageElapsedTime;
    public float stageElapsedTime {
        get { return _stageElapsedTime; }
        private set { _stageElapsedTime = value; }
    }
    [SerializeField] private bool _paused;
    public bool paused {
        get { return _paused; }
        private set { _paused = value; }
    }
    [SerializeField] private bool _cancelled;
    public bool cancelled
    {
        get { return _cancelled; }
        private set { _cancelled = value; }
    }
    [SerializeField] private bool _completed;
    public bool completed {
        get { return _completed; }
        private set { _completed = value; }
    }
    [SerializeField] private bool _started;
    public bool started {
        get { return _started; }
        private set { _started = value; }
    }
    public bool running {
        get {return !paused && !completed && !cancelled && started;}
    }
    private Coroutine coroutine = null;

    /// <summary>
    /// Sums the adjusted time of every stage up front. Example: stage times 10 and 5 with modifier
    /// 2, where the second stage ignores the modifier, give 20 + 5 = 25.
    /// </summary>
    public CraftingTransformation(RecipeKnowledge recipe, int size, float craftTimeModifier)
    {
        this.recipe = recipe;
        this.size = size;
        this.craftTimeModifier = craftTimeModifier;
        this.paused = false;
        this.completed = false;
        this.coroutine = null;
        this.currentStage = 0;
        this.cancelled = false;
        this.started = false;
        totalElapsedTime = 0.0f;
        stageElapsedTime = 0.0f;
        totalRequiredTime = 0.0f;
        for (int i = 0; i < recipe._stages.Count; i++)
        {
            totalRequiredTime += GetAdjustedStageRequiredTime(i);
        }
    }
    /// <summary>
    /// Only the stage timer is reset here; currentStage and totalElapsedTime keep their values.
    /// </summary>
    public void Start(MonoBehaviour coroutineHost)
    {
        stageElapsedTime = 0;
        StartProgress(coroutineHost);
        started = true;
        paused = false;
        if (TransformationStarted != null)
        {
            TransformationStarted();
        }
    }
    public void StartProgress(MonoBehaviour coroutineHost)
    {
        if (coroutine == null)
        {
            // Seeding the tick here makes the first measured delta start now instead of at time
            // zero.
            _lastTick = GameUtil.GetCurrentTime(TimeMode.GAME_TIME);
            coroutine = coroutineHost.StartCoroutine(TransformationCoroutine());
        }
    }
    public void Pause()
    {
        paused = true;
    }
    public void Resume()
    {
        paused = false;
    }
    public void Cancel()
    {
        cancelled = true;
        if (TransformationCanceled != null)
        {
            TransformationCanceled();
        }
    }
    /// <summary>
    /// Simulate caps total elapsed time at the required time, so this reaches 1 at completion; 12.5
    /// of 25 gives 0.5.
    /// </summary>
    public float GetTotalProgress()
    {
        return totalElapsedTime / totalRequiredTime;
    }
    
    public float GetStageProgress()
    {
        if (currentStage >= recipe._stages.Count)
        {
            return 1.0f;
        }
        return stageElapsedTime / GetAdjustedStageRequiredTime(currentStage);
    }
    /// <summary>
    /// Yields before each step, so the first Simulate call happens on the next frame; the loop ends
    /// once every stage is done or cancellation is seen.
    /// </summary>
    IEnumerator TransformationCoroutine()
    {
        while(currentStage < recipe._stages.Count)
        {
            yield return null;
            if (cancelled)
            {
                break;
            }
            float currentTime = GameUtil.GetCurrentTime(TimeMode.GAME_TIME);
            Simulate(currentTime - _lastTick);
            _lastTick = currentTime;
        }
    }

    /// <summary>
    /// Divides the batch size by the stage output's item value, rounds, and never returns less than
    /// 1. Example: size 10 and value 3 give 3.33, so 3; size 1 and value 4 round to 0, raised to 1.
    /// </summary>
    public int GetYieldQuantity (int transformationIndex)
    {
        return Mathf.Max(1, Mathf.RoundToInt(this.size / (float)recipe._stages[transformationIndex].output.itemValue));
    }

    /// <summary>
    /// Returns 0 for an index outside the stages; otherwise the stage time is multiplied by the
    /// craft time modifier unless the stage ignores it, so 10 with modifier 1.5 gives 15.
    /// </summary>
    public float GetAdjustedStageRequiredTime(int stageIndex)
    {
        if (stageIndex < 0 || stageIndex >= recipe._stages.Count)
        {
            return 0.0f;
        }
        if (recipe._stages[stageIndex].ignoreQuantityTimeModifer == false)
        {
            return recipe._stages[stageIndex].timeRequired * this.craftTimeModifier;
        }
        else
        {
            return recipe._stages[stageIndex].timeRequired;
        }
    }
    /// <summary>
    /// The loop lets one large delta finish several stages, carrying leftover time forward.
    /// Example: stage times 4 and 6, delta 11: stage 0 completes leaving 7, stage 1 completes
    /// leaving 1, then completion fires. Afterwards the early return above stops repeat events.
    /// </summary>
    public void Simulate(float delta)
    {
        if (paused)
        {
            return;
        }
        if (currentStage >= recipe._stages.Count)
        {
            return;
        }
        stageElapsedTime += delta * this.timeScale;
        totalElapsedTime += delta * this.timeScale;
        totalElapsedTime = Mathf.Min(totalRequiredTime, totalElapsedTime);
        while(currentStage < recipe._stages.Count && stageElapsedTime >= GetAdjustedStageRequiredTime(currentStage))
        {
            float carryOver = GetAdjustedStageRequiredTime(currentStage);
            stageElapsedTime -= carryOver;
            if (StageCompleted != null)
            {
                StageCompleted(currentStage);
            }
            currentStage++;
        }
        if (currentStage >= recipe._stages.Count)
        {
            completed = true;
            if (TransformationCompleted != null)
            {
                TransformationCompleted();
            }
            return;
        }
    }
    public void OnBeforeSerialize()
    {
        if (recipe != null)
        {
            this._recipeDataName = recipe.name;
        }
    }
    /// <summary>
    /// If no data manager has registered itself yet, recipe is left unset after loading.
    /// </summary>
    public void OnAfterDeserialize()
    {
        if (GameUtil.DataManager != null)
        {
            recipe = GameUtil.DataManager.GetRecipeData(_recipeDataName);
        }
        if (_craftTimeModifier == 0 /*really you can't craft more quickly than instantly*/)
        {
            _craftTimeModifier = 1;
        }
    }
}
