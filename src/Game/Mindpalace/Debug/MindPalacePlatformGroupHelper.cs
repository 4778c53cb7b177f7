/*
 * Stores level and group indices and renames each direct child to this object's name, leaving
 * deeper descendants unchanged.
 */
using UnityEngine;

public class MindPalacePlatformGroupHelper : MonoBehaviour
{
    public int _levelIndex;
    public int _groupIndex;

    public void RenameChildren()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).name = name;
        }
    }

}
