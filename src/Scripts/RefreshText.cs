/*
 * On enable and on inspector validation, sets the text of the attached TextMesh back to its own
 * value, or that of the TextMeshPro when no TextMesh is present. One of the two components must be
 * there.
 */
using UnityEngine;
using TMPro;

public class RefreshText : MonoBehaviour
{
    private void OnEnable()
    {
        RefreshTextMethod();
    }
    private void OnValidate()
    {
        RefreshTextMethod();
    }

    private void RefreshTextMethod()
    {
        TextMesh textmesh = GetComponent<TextMesh>();
        if(textmesh == null)
        {
            TextMeshPro textmeshpro = GetComponent<TextMeshPro>();
            string meshProText = textmeshpro.text;
            // Assigning a different string first means the original is written back as a change of
            // value, not the same string again.
            textmeshpro.text = "...";
            textmeshpro.text = meshProText;
        }
        else
        {
            string text = textmesh.text;
            textmesh.text = "...";
            textmesh.text = text;
        }
        
    }
}
