using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

[System.Serializable]
public class SceneField
{
    [SerializeField]
    private string path = "";
    public string ScenePath
    {
        get
        {
            return path;
        }
    }
    public string Name
    {
        get
        {
            return path.Substring(Mathf.Clamp(path.LastIndexOf('/') + 1, 0, path.Length));
        }
    }

    #region Constructors
    public SceneField(SceneField src)
    {
        path = src.path;
    }
    #endregion

    #region Class Methods
    private bool ValidatePath(string aPath)
    {
        return true;
    }

    public bool ValidatePath()
    {
        return ValidatePath(path);
    }
    #endregion

    #region Operators
    public static implicit operator string(SceneField sceneField)
    {
        return sceneField.ScenePath;
    }
    #endregion 

    public void SaveAssetPath() { }

    private string GetSceneAssetPath(string scenePath)
    {
        int first = scenePath.IndexOf("Assets", System.StringComparison.Ordinal) + 7;
        int last = scenePath.LastIndexOf(".unity", System.StringComparison.Ordinal);
        return scenePath.Substring(first, last - first);
    }

    public static bool operator ==(SceneField a, SceneField b)
    {
        if (a as object == null)
        {
            if (b as object == null)
            {
                return true;
            }
            return false;
        }

        if (b as object == null)
        {
            return false;
        }
        return a.ScenePath == b.ScenePath;
    }

    public static bool operator !=(SceneField a, SceneField b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        SceneField objAsPart = obj as SceneField;
        if (objAsPart == null)
            return false;
        else
            return this == objAsPart;
    }

}
