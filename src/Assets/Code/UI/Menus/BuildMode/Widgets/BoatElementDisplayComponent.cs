/*
 * Fields only: a tile's image, text, _canBuild object and BoatComponentData.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BoatElementDisplayComponent : DisplayComponent
{
    public Image _sprite;
    public TextMeshProUGUI _text;
    public GameObject _canBuild;
    public BoatComponentData _data;
}
