/*
 * Marker component holding the graphic that a category notifications manager toggles for one
 * category.
 */
using UnityEngine;

public class CategoryNotificationPiece : MonoBehaviour
{
    public GameObject graphic;
}
