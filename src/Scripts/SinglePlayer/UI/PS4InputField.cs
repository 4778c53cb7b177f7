/*
 * Menu input field that carries a localized text for its name.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PS4InputField : MenuInputField
{

    public LocalizedUIText InputFieldName;
}
