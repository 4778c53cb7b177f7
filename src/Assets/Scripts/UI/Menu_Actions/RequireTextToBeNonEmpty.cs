/*
 * Shows _objectToToggle only while _text holds non-empty text, rechecking this every frame.
 */
using UnityEngine;
using TMPro;

public class RequireTextToBeNonEmpty : MonoBehaviour
{
	public TextMeshProUGUI _text;
	public GameObject _objectToToggle;

	void Update()
	{
		_objectToToggle.SetActive (_text.text != "" && _text.text != string.Empty);
	}
}
