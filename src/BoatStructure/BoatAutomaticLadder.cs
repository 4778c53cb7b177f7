// A boat structure's ladder: reaches the floor below and climbs the structure's stories.
using UnityEngine;

public class BoatAutomaticLadder : AutomaticLadder
{
    public int _nbStories = 1;
    public float _storyHeight = 4f;

    protected override float GetHeightAbove()
    {
        return _nbStories * _storyHeight;
    }
}
