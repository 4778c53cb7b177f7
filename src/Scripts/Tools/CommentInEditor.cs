using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class CommentInEditor : MonoBehaviour
{
#if UNITY_EDITOR
    public double _fontSize;

    public string _commentText;
#endif
}
