/// <summary>
/// Tints the loading screen background and the cat sprite by time of day from a list of timed
/// colour keys. Awake sorts the keys by time. Each OnEnable finds the pair of neighbouring keys
/// whose range holds the current schedule time and blends their colours by the progress through
/// that range.
/// </summary>
public class LoadingScreenColor : UnityEngine.MonoBehaviour
{
    [System.Serializable]
    public struct Define
    {
        public float time;

        public UnityEngine.Color colorBackground;

        public UnityEngine.Color colorCat;
    }

    public UnityEngine.SpriteRenderer _background;

    public tk2dSprite _cat;

    public System.Collections.Generic.List<LoadingScreenColor.Define> _defines = new System.Collections.Generic.List<LoadingScreenColor.Define>();

    private void Awake()
    {
        this._defines.Sort((LoadingScreenColor.Define a, LoadingScreenColor.Define b) => a.time.CompareTo(b.time));
    }

    private void OnEnable()
    {
        for (int i = 0; i < this._defines.Count; i++)
        {
            LoadingScreenColor.Define define = this._defines[i];
            // The last key pairs with the first, which closes the day into a loop; a single key
            // pairs with itself.
            LoadingScreenColor.Define define2 = (i + 1 < this._defines.Count) ? this._defines[i + 1] : this._defines[0];
            // The first matching range wins. If none matches, or the list is empty, the colours
            // stay as they were.
            if (GameUtil.DayScheduleManager.IsTimeWithinRange(define.time, define2.time, true))
            {
                float timeProgress = GameUtil.DayScheduleManager.GetTimeProgress(define.time, define2.time, true);
                this._background.color = UnityEngine.Color.Lerp(define.colorBackground, define2.colorBackground, timeProgress);
                this._cat.color = UnityEngine.Color.Lerp(define.colorCat, define2.colorCat, timeProgress);
                return;
            }
        }
    }
}
