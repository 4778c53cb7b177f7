/*
 * Asset listing acetate item data. The projector's choice menu offers each listed acetate that the
 * player holds at least one of.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Structures/AcetableTable")]
public class AcetableTable : ScriptableObject
{
    private static string DATA_DIRECTORY_PATH = "Assets/Cylevo/Data/ItemData/Acetate";
    private static string DIRECTORY = "Acetate";

    public List<ItemData> acetates = new List<ItemData>();

    public void AddAllAcetatesToList()
    {
    }
}
