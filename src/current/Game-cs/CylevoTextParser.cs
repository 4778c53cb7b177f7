/// <summary>
/// Applies a configured list of from/to string substitutions to text, and registers itself in
/// GameUtil in Awake so other code can reach it.
/// </summary>
public class CylevoTextParser : Sirenix.OdinInspector.SerializedMonoBehaviour
{
    [System.Serializable]
    public struct TextSwap
    {
        public string from;

        public string to;
    }

    public CylevoTextParser.TextSwap[] _replaceStrings;

    public void Awake()
    {
        GameUtil.CylevoTextParser = this;
    }

    public string Parse(string src)
    {
        CylevoTextParser.TextSwap[] replaceStrings = this._replaceStrings;
        for (int i = 0; i < replaceStrings.Length; i++)
        {
            CylevoTextParser.TextSwap textSwap = replaceStrings[i];
            // Swaps run in array order, each on the previous result, so A→B followed by B→C turns
            // A into C.
            src = src.Replace(textSwap.from, textSwap.to);
        }
        return src;
    }
}
