/*
 * Asset of id–value pairs that is looked up by id, with a cache filled only in play mode.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/BalanceData/BalanceData", order = 2)]
public class BalanceData : AbstractBalanceData
{
    [System.Serializable]
    public class BalanceElement
    {
        public string id;
        public float value;
    }

    public List<BalanceElement> _data = new List<BalanceElement>();

    private Dictionary<string, BalanceElement> _balanceElemementCache = new Dictionary<string, BalanceElement>();

    public override float GetValue(string id)
    {
        // Outside play mode every call searches _data again. In play mode the first hit caches the
        // element itself, so later value edits on it still show, but replacing or removing it in
        // the list does not.
        if (Application.isPlaying && _balanceElemementCache.ContainsKey(id))
        {
            return _balanceElemementCache[id].value;
        }

        var foundBalanceElement = _data.Find((p) => p.id == id);

        if(foundBalanceElement != null)
        {
            if (Application.isPlaying)
            {
                _balanceElemementCache.Add(id, foundBalanceElement);
            }

            return foundBalanceElement.value;
        }

        // A missing id logs an error and yields 1 without being cached, so each later call
        // searches and logs again.
        Debug.LogError($"Balance element [{id}] in [{name}] does not exists");

        return 1f;
    }
}
