// An optional part of a boat structure whose layout switches when another component touches or stands above it; may carry its own ladder.
using System.Collections.Generic;
using UnityEngine;

public class BoatAdditionalStructure : MonoBehaviour
{
    public BoxCollider2D _collision;
    public List<int> _disablingLayers = new List<int>();
    public bool _modifyIfAnotherComponentIsAbove;
    public bool _modifyIfAnotherComponentIsTouching = true;

    public GameObject _defaultLayout;
    public GameObject _conditionalLayout;
    public bool _useForDefaultLayout;
    public bool _useForConditionalLayout;

    public bool _useLadder;
    public ObjectTarget[] _possibleLadderPosition;

    private BoatAutomaticLadder _ladder;

    public void InitializeLadder(GameObject ladderTemplate, Transform parent)
    {
        if (_ladder == null)
        {
            _ladder = Instantiate(ladderTemplate, parent).GetComponent<BoatAutomaticLadder>();
        }
    }

    public BoatAutomaticLadder GetLadder()
    {
        return _ladder;
    }
}
