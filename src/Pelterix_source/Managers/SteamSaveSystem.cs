/*
 * Builds both paths once in the constructor. A save first copies the current file over the backup
 * and then replaces the main file through a temporary file. A load falls back to a fresh T when
 * neither file can be read. Both methods always end by calling the base completion method, even
 * after a failure.
 */
using System;
using System.IO;
using UnityEngine;

// Saves to a file under Application.persistentDataPath, keeping the previous file as the backup and reading
// the backup when the main file is missing or can't be read.
public class SteamSaveSystem<T> : SaveSystem<T> where T : new()
{
    private readonly string _path;
    private readonly string _backupPath;

    public SteamSaveSystem(string path, string backupPath)
    {
        // ".sav" is appended to both names, under the persistent data folder.
        _path = Path.Combine(Application.persistentDataPath, path + ".sav");
        _backupPath = Path.Combine(Application.persistentDataPath, backupPath + ".sav");
    }

    public override void Save()
    {
        _isSaving = true;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            byte[] bytes = DataSerializer.Serialize(GetData());
            if (File.Exists(_path))
            {
                // The previous save is copied to the backup before being overwritten, so the
                // backup is one save behind.
                File.Copy(_path, _backupPath, true);
            }
            // Writing to a temporary file first means a failed write leaves the main file
            // untouched.
            File.WriteAllBytes(_path + ".tmp", bytes);
            File.Copy(_path + ".tmp", _path, true);
            File.Delete(_path + ".tmp");
        }
        catch (Exception e)
        {
            Debug.LogError("Saving " + _path + " failed: " + e.Message);
        }
        // This runs even after an exception, so _isSaving is always cleared.
        OnSavingComplete();
    }

    public override void Load()
    {
        if (!TryLoad(_path) && !TryLoad(_backupPath))
        {
            _data = new T();
        }
        OnLoadingComplete();
    }

    private bool TryLoad(string path)
    {
        if (!File.Exists(path))
        {
            return false;
        }
        try
        {
            T data = DataSerializer.Deserialize<T>(File.ReadAllBytes(path));
            // A null deserialization result counts as a failure, so the backup is tried next.
            if (data == null)
            {
                return false;
            }
            _data = data;
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError("Loading " + path + " failed: " + e.Message);
            return false;
        }
    }
}
