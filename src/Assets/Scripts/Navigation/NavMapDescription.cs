/*
 * Holds references to a nav map and three text fields; Update does nothing.
 */
using UnityEngine;
using TMPro;

public class NavMapDescription : MonoBehaviour
{
    public NavMap _navMap;
    public TMP_Text _title;
    public TMP_Text _description;
    public TMP_Text _distance;

    void Update()
    {
    }
}
