// The pole holding a zipline's rope: shown on the higher end of a zipline pair, standing on the floor below.
using UnityEngine;

public class BoatAutomaticZiplinePole : MonoBehaviour
{
    public GameObject _pole;
    public BoxCollider2D _collider;
    public Transform _body;

    public void ShowPole()
    {
        _pole.SetActive(true);
        UpdatePole();
    }

    public void HidePole()
    {
        _pole.SetActive(false);
    }

    public void UpdatePole()
    {
        AutomaticLadder.Stretch(_collider, _body, AutomaticLadder.FloorDistance(this, 500f), 0f);
    }
}
