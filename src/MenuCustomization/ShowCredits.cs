/*
 * Shows the pause screen credits whenever this object becomes enabled.
 */
using UnityEngine;

public class ShowCredits : MonoBehaviour
{
    void OnEnable()
    {
        PauseScreen.GetInstance().ShowCredits();
    }
}
