// Keeps the enabled WorldAgendaTargets, finds them for agenda entries by search type and locks the exclusive ones in use.
using System.Collections.Generic;
using UnityEngine;

public class AgendaTargetManager
{
    /// <summary>
    /// Registered targets in registration order; Register refuses duplicates.
    /// </summary>
    private readonly List<WorldAgendaTarget> _targets = new List<WorldAgendaTarget>();
    /// <summary>
    /// Lock holder for each exclusive target; Unregister drops the lock together with the target.
    /// </summary>
    private readonly Dictionary<WorldAgendaTarget, BaseAgendaEntry> _locks = new Dictionary<WorldAgendaTarget, BaseAgendaEntry>();

    public void Register(WorldAgendaTarget target)
    {
        if (!_targets.Contains(target))
        {
            _targets.Add(target);
        }
    }

    public void Unregister(WorldAgendaTarget target)
    {
        _targets.Remove(target);
        _locks.Remove(target);
    }

    public bool IsTargetInScene(AgendaTarget target)
    {
        return _targets.Exists(t => t != null && t.agendaTarget == target);
    }

    public bool IsLocked(WorldAgendaTarget target)
    {
        return target != null && _locks.ContainsKey(target);
    }

    public List<WorldAgendaTarget> GetAllTargets(AgendaTarget target, bool excludeLocked = false)
    {
        return _targets.FindAll(t => t != null && t.agendaTarget == target && (!excludeLocked || !IsLocked(t)));
    }

    public WorldAgendaTarget PeekAgendaTarget(SearchableAgendaTarget search, SpiritType spiritType, BaseAgendaEntry requester, bool excludeLocked)
    {
        if (search == null)
        {
            return null;
        }

        // A candidate must match the wanted AgendaTarget and be active in the hierarchy. With
        // excludeLocked, a target held by another agenda is left out. SAME_SCENE_ONLY keeps only
        // targets in the requester's scene, unless there is no requester.
        List<WorldAgendaTarget> candidates = _targets.FindAll(t => t != null && t.agendaTarget == search.target && t.gameObject.activeInHierarchy
            && (!excludeLocked || IsFreeFor(t, requester))
            && (search.type != AgendaTargetSearchType.SAME_SCENE_ONLY || requester == null || t.gameObject.scene == requester.gameObject.scene));
        if (candidates.Count == 0)
        {
            return null;
        }
        if (search.type == AgendaTargetSearchType.RANDOM)
        {
            // RANDOM ignores distance and picks uniformly; the exclusive upper bound lets every
            // index from 0 to Count minus 1 come up.
            return candidates[Random.Range(0, candidates.Count)];
        }

        // The origin is the requester's agenda position, else the requester's own position, else
        // the world origin. CLOSEST_PLAYER and CLOSEST_TO_SPIRIT override it when the player or
        // that spirit's manager exists.
        Vector3 origin = requester == null ? Vector3.zero : requester.agenda != null ? requester.agenda.transform.position : requester.transform.position;
        if (search.type == AgendaTargetSearchType.CLOSEST_PLAYER && GameUtil.PlayerObject != null)
        {
            origin = GameUtil.PlayerObject.transform.position;
        }
        else if (search.type == AgendaTargetSearchType.CLOSEST_TO_SPIRIT && GameUtil.GetSpiritManager(search.spirit) != null)
        {
            origin = GameUtil.GetSpiritManager(search.spirit).transform.position;
        }

        WorldAgendaTarget closest = null;
        float closestDistance = float.MaxValue;
        foreach (WorldAgendaTarget candidate in candidates)
        {
            // Distance uses x and y only; since the comparison is strict, the earlier candidate in
            // the list wins a tie.
            float distance = Vector2.Distance(candidate.transform.position, origin);
            if (distance < closestDistance)
            {
                closest = candidate;
                closestDistance = distance;
            }
        }
        return closest;
    }

    public WorldAgendaTarget LockAgendaTarget(SearchableAgendaTarget search, SpiritType spiritType, BaseAgendaEntry requester)
    {
        WorldAgendaTarget target = PeekAgendaTarget(search, spiritType, requester, true);
        // Only exclusive targets are locked; a non-exclusive target is returned without a lock, so
        // others can share it.
        if (target != null && target._exclusive)
        {
            // Overwrites any lock IsFreeFor let this requester pass, such as one held by another
            // entry of the same agenda.
            _locks[target] = requester;
        }
        return target;
    }

    public void ReleaseAgendaTarget(WorldAgendaTarget target, BaseAgendaEntry owner)
    {
        // Only the entry holding the lock can release it; a release by anyone else is ignored.
        if (target != null && _locks.TryGetValue(target, out BaseAgendaEntry lockOwner) && lockOwner == owner)
        {
            _locks.Remove(target);
        }
    }

    private bool IsFreeFor(WorldAgendaTarget target, BaseAgendaEntry requester)
    {
        // A target is free when it is unlocked, when its lock has a null owner, when the requester
        // holds the lock, or when the holder belongs to the requester's agenda.
        return !_locks.TryGetValue(target, out BaseAgendaEntry owner) || owner == null || owner == requester
            || (requester != null && owner.agenda == requester.agenda);
    }
}
