/*
 * Serializable record for one spirit entry on the filing cabinet screen, holding its icon, its
 * name and the info lines, all set by the constructor.
 */
using UnityEngine;
using System.Collections.Generic;


[System.Serializable]
public class FilingCabinetDisplayInfo 
{
    public Sprite spiritIcon;
    public string spiritName;
    public List<string> spiritInfos;


    public FilingCabinetDisplayInfo(Sprite spiritIcon, string spiritName, List<string> spiritInfos)
    {
        this.spiritIcon = spiritIcon;
        this.spiritName = spiritName;
        this.spiritInfos = spiritInfos;
    }
}
