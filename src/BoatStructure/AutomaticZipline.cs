// One end of a zipline: linked by ID to the other end on the boat; the second end holds the rope stretched to the first.
using System;
using UnityEngine;

public class AutomaticZipline : MonoBehaviour
{
    [Serializable]
    public class Link
    {
        /// <summary>
        /// Stays false until SetLinkedZipline is called; while it is false, InitializeZipline does
        /// nothing.
        /// </summary>
        public bool isSet;
        public bool isFirstZipline;
        public string linkedZiplineID = "";
        public string linkedZiplineScene = "";
    }

    public Transform _ropeAttachPosition;
    public EdgeCollider2D _rope;

    public Link LinkedZipline { get; set; } = new Link();

    public void SetLinkedZipline(bool isFirstZipline, string linkedZiplineID, string linkedZiplineScene)
    {
        // Replaces the whole link rather than editing the existing one.
        LinkedZipline = new Link { isSet = true, isFirstZipline = isFirstZipline, linkedZiplineID = linkedZiplineID, linkedZiplineScene = linkedZiplineScene };
    }

    public void InitializeZipline()
    {
        // Only the second end builds the rope, so each pair draws one rope.
        if (!LinkedZipline.isSet || LinkedZipline.isFirstZipline)
        {
            return;
        }
        // Looks up the other end among the boat's structures by sub ID; linkedZiplineScene takes
        // no part in the search.
        BoatStructure other = GameUtil.BoatManager.GetBoatComponents<BoatStructure>().Find(p => p.IDComponent.GetSubID() == LinkedZipline.linkedZiplineID);
        if (other != null && other._automaticZipline != null)
        {
            UpdateZipline(other._automaticZipline, true);
        }
    }

    public void UpdateZipline(AutomaticZipline other, bool createNewMesh)
    {
        if (_rope != null)
        {
            // Both attach points are converted into the rope collider's local space, running from
            // this end to the other.
            _rope.points = new Vector2[] { _rope.transform.InverseTransformPoint(_ropeAttachPosition.position), _rope.transform.InverseTransformPoint(other._ropeAttachPosition.position) };
        }
    }
}
