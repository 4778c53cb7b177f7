/*
 * GetData builds a dictionary from key to asset on first use and reuses it while its count still
 * matches _datas.
 */
using System.Collections.Generic;
using UnityEngine;

// A table of data assets found by key; in the editor its _datas are gathered from GetDirectoryPath().
public abstract class DataLookupTable<T> : ScriptableObject where T : Object
{
    public const string DATA_DIRECTORY_PATH = "Assets/Cylevo/Data/";

    public List<T> _datas = new List<T>();

    private Dictionary<long, T> _lookup;

    protected abstract string GetDirectoryName();

    protected abstract string GetDirectoryPath();

    protected abstract long GetKey(T data);

    public T GetData(long key)
    {
        if (_lookup == null || _lookup.Count != _datas.Count)
        {
            _lookup = new Dictionary<long, T>();
            foreach (T data in _datas)
            {
                if (data != null)
                {
                    // When two entries share a key, the later one in _datas wins.
                    _lookup[GetKey(data)] = data;
                }
            }
        }
        // A missing key returns default, which is null for these asset types.
        _lookup.TryGetValue(key, out T found);
        return found;
    }

    public List<T> GetDatas()
    {
        // Returns a copy, so callers cannot change _datas.
        return new List<T>(_datas);
    }
}
