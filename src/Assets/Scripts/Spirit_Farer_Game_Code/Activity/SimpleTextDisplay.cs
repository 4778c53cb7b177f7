using TMPro;
using UnityEngine;

// A text label shown at a world position (e.g. the name of the hovered building) and hidden again.
public class SimpleTextDisplay : MonoBehaviour
{
    public TMP_Text _text;
    public GameObject _root;

    private GameObject Root => _root != null ? _root : gameObject;

    public bool IsHidden => !Root.activeSelf;

    public void SetAndShowDisplay(string text, Vector3 position)
    {
        if (_text != null)
        {
            _text.text = text;
        }
        transform.position = position;
        Root.SetActive(true);
    }

    public void HideDisplay()
    {
        Root.SetActive(false);
    }
}
