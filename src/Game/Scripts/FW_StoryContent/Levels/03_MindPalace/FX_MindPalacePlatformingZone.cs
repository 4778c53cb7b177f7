/*
 * Defines a rectangular play area that wraps the player and the cat across its edges and moves a
 * camera-bounds object vertically after the player. It also drives disappearing platforms indexed
 * by level and group. OnEnable can first rebuild _levels from helper components in its children.
 * It then collects the platforms under each group's objects into _platformGroups[level][group].
 * SetLevelIndex chooses the level that the group methods act on and gives only that level's
 * platforms a visible phased view. Once LevelTransitioner reports the level is being left, camera
 * following stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Events;

public class FX_MindPalacePlatformingZone : SerializedMonoBehaviour
{
    public bool _wrapHorizontal;
    public bool _wrapVertical;
    
    public Transform _boundBottomLeft;
    public Transform _boundTopRight;

    public bool _active;
    Transform _player;
    Transform _cat;
    public UnityEvent _onPlayerWrapAround;
    public UnityEvent _onCatWrapAround;

    /// <summary>
    /// Unity's own serializer cannot store nested lists, so Odin serializes this field instead.
    /// </summary>
    [NonSerialized, OdinSerialize] public List<MindPalaceLevel> _levels;
    /// <summary>
    /// Built in OnEnable as level, then group, then every platform found under that group's
    /// objects.
    /// </summary>
    List<List<List<FX_MindPalaceMovingPlatform>>> _platformGroups;

    public int _platformGroupIndex;

    public Transform _cameraBoundsObject;

    public bool _camBoundsFollowVertically;
    public float _verticalFollowDeadzone;
    public float _camSpeed;

    public bool _rebuildGroupsOnStart;

    public float RightBound => _boundTopRight.position.x;
    public float LeftBound => _boundBottomLeft.position.x;
    public float DownBound => _boundBottomLeft.position.y;
    public float UpBound => _boundTopRight.position.y;

    public ParticleSystem _wrapVFXPlayer, _wrapVFXCat;
    
    void OnEnable()
    {
        // Rebuilding happens before the flattening below so that it reads the fresh levels.
        if (_rebuildGroupsOnStart)
            BuildGroupsFromChildren();
        
        _player = GameUtil.PlayerCharacter.transform;
        _cat = GameUtil.CatCharacter.transform;
        _platformGroups = new List<List<List<FX_MindPalaceMovingPlatform>>>();
        for (var level = 0; level < _levels.Count; level++)
        {
            _platformGroups.Add(new List<List<FX_MindPalaceMovingPlatform>>());
            foreach (var group in _levels[level]._objectGroups)
            {
                List<FX_MindPalaceMovingPlatform> platformsInGroup = new List<FX_MindPalaceMovingPlatform>();
                foreach (var obj in group)
                {
                    // Inactive children are included, so disabled platforms are still collected.
                    platformsInGroup.AddRange(obj.GetComponentsInChildren<FX_MindPalaceMovingPlatform>(true));
                }
                _platformGroups[level].Add(platformsInGroup);
            }
        }

        LevelTransitioner.GetInstance().LeavingLevel += OnExitLevelScene;
    }

    void OnDisable()
    {
        LevelTransitioner.GetInstance().LeavingLevel -= OnExitLevelScene;
    }

    
    bool _sceneIsCurrentlyChanging;
    void OnExitLevelScene()
    {
        // Nothing here clears this flag, so camera following stays off for the rest of this
        // object's life.
        _sceneIsCurrentlyChanging = true;
    }
    void Update()
    {
        if (_active)
        {
            WrapTransform(_player);
            WrapTransform(_cat);

            // The effects follow the characters so they play wherever a wrap puts them.
            _wrapVFXPlayer.transform.position = _player.position;
            _wrapVFXCat.transform.position = _cat.position;
        }

        // Skipped while the game is paused or the scene is changing.
        if (_camBoundsFollowVertically && Time.timeScale != 0 && !_sceneIsCurrentlyChanging)
        {
            Vector3 n = _cameraBoundsObject.position;

            // _camSpeed is the smoothing time, and _camVel carries the velocity from one frame to
            // the next.
            n.y = Mathf.SmoothDamp(n.y, _player.position.y, ref _camVel, _camSpeed);

            _cameraBoundsObject.position = n;
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        // Draws a box centred between the bounds and sized to their span.
        Gizmos.DrawWireCube(new Vector3(LeftBound + (RightBound - LeftBound) / 2, DownBound + (UpBound - DownBound) / 2, 0), new Vector3(RightBound - LeftBound, UpBound - DownBound, 0));
    }

    public void WrapTransform(Transform t)
    {
        Vector3 p = t.position;

        if (_wrapHorizontal)
        {
            // Wraps only 0.5 past the edge and lands exactly on the far edge, so it does not
            // bounce straight back: with bounds −10 to 10, x 10.6 becomes −10, and −10 is not
            // below −10.5.
            if (t.position.x > RightBound+0.5f)
            {
                p.x = LeftBound;

                if (t == _player)
                {
                    _onPlayerWrapAround.Invoke();
                    
                }
                else if (t == _cat)
                {
                    _onCatWrapAround.Invoke();
                }
            }
            else if (t.position.x < LeftBound-0.5f)
            {
                p.x = RightBound;
                
                if (t == _player)
                {
                    _onPlayerWrapAround.Invoke();
                    
                }
                else if (t == _cat)
                {
                    _onCatWrapAround.Invoke();
                }
            }
        }
        // Vertical wrapping has no margin and raises no events; landing exactly on the opposite
        // bound does not count as past it.
        if (_wrapVertical)
        {
            if (t.position.y > UpBound)
            {
                p.y = DownBound;
            }
            else if (t.position.y < DownBound)
            {
                p.y = UpBound;
            }
        }

        t.position = p;
    }

    float _camVel;

    int _levelIndex;

    public void EnablePhasedView(int level)
    {
        // Loops over every level; an index that matches no level sets all platforms to 0.
        for (int i = 0; i < _platformGroups.Count; i++)
        {
            for (int j = 0; j < _platformGroups[i].Count; j++)
            {
                foreach (var platform in _platformGroups[i][j])
                {
                    if (level == i)
                    {
                        platform.SetPhasedView(1f);
                    }
                    else
                    {
                        platform.SetPhasedView(0f);
                    }
                }
            }
        }
    }

    public void RevealGroupAtIndex(int index)
    {
        // Uses the level from SetLevelIndex, 0 by default; an index outside the lists throws.
        foreach (var platform in _platformGroups[_levelIndex][index])
        {
            platform.Reveal();
        }
    }

    public void HideGroupAtIndex(int index)
    {
        foreach (var platform in _platformGroups[_levelIndex][index])
        {
            platform.Hide();
        }
    }

    public void ToggleGroupAtIndex(int index)
    {
        foreach (var platform in _platformGroups[_levelIndex][index])
        {
            platform.Toggle();
        }
    }

    public void HideAllGroups()
    {

        foreach (var level in _platformGroups)
        {
            foreach (var group in level)
            {
                foreach (var platform in group)
                {
                    // HideNow skips the events, the particles and the transition delay that Hide
                    // would add.
                    platform.HideNow();
                }
            }
        }
    }

    public void SetLevelIndex(int level)
    {
        _levelIndex = level;

        EnablePhasedView(level);
    }

    public void ChangeColumnWidth(float newWidth)
    {
        // Keeps the bounds symmetric about the parent: a width of 20 puts them at local x −10 and
        // 10. Only x changes.
        var topRightPos = _boundTopRight.localPosition;
        topRightPos.x = newWidth / 2;
        _boundTopRight.localPosition = topRightPos;
        
        topRightPos = _boundBottomLeft.localPosition;
        topRightPos.x = newWidth / -2;
        _boundBottomLeft.localPosition = topRightPos;

            var bounds = _cameraBoundsObject.GetComponent<CameraBounds>()._cameraBounds;
        
        var newExtents = bounds.extents;
        newExtents.x = newWidth / 2;
        // The y extent is 0.5625 times x: a width of 20 gives extents of 10 by 5.625 and a centre
        // y of 2.8125.
        newExtents.y = newExtents.x * 0.5625f;

        _cameraBoundsObject.GetComponent<CameraBounds>()._cameraBounds.extents = newExtents;
        var newCenter = _cameraBoundsObject.GetComponent<CameraBounds>()._cameraBounds.center;
        newCenter.y = newExtents.y / 2;
        _cameraBoundsObject.GetComponent<CameraBounds>()._cameraBounds.center = newCenter;
    }

    public void BuildGroupsFromChildren()
    {
        
        var groups = GetComponentsInChildren<MindPalacePlatformGroupHelper>(true).ToList();
       

        // Existing levels are discarded. Each helper goes to its own level and group index, and
        // missing entries are padded with empty ones: a helper at level 2, group 1 adds levels 0
        // to 2 and groups 0 and 1 in level 2.
        _levels.Clear();

        foreach (var group in groups)
        {
            while(_levels.Count <= group._levelIndex)
                _levels.Add(new MindPalaceLevel());

            var level = _levels[group._levelIndex];
                
            while(level._objectGroups.Count <= group._groupIndex)
                level._objectGroups.Add(new List<GameObject>());

            level._objectGroups[group._groupIndex].Add(group.gameObject);
        }
    }
}

/// <summary>
/// One level's groups; the GameObjects in each inner list are searched for platforms in OnEnable.
/// </summary>
public class MindPalaceLevel
{
    [NonSerialized, OdinSerialize]
    public List<List<GameObject>> _objectGroups = new List<List<GameObject>>();
}
