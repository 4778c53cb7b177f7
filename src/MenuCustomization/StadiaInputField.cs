/*
 * A subclass of the menu input field that adds no members.
 */
using UnityEngine;
using UnityEngine.TextCore;
using UnityEngine.UI; 

public class StadiaInputField : MenuInputField
{
}
