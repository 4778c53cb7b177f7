// Stand-in for UnityEngine's RaycastHit2D, ContactFilter2D, ContactPoint2D, Collision2D and LayerMask (Unity engine):
// the values the 2D queries and contact messages hand back, and the layer names the host sets.
using System;

namespace UnityEngine
{
    public struct RaycastHit2D
    {
        internal Collider2D m_Collider;

        public Collider2D collider => m_Collider;

        public Rigidbody2D rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;

        public Vector2 point { get; set; }

        public Vector2 normal { get; set; }

        public float distance { get; set; }

        public float fraction { get; set; }

        public static implicit operator bool(RaycastHit2D hit) => hit.m_Collider != null;
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public bool useDepth;
        public bool useNormalAngle;
        public bool useOutsideNormalAngle;
        public LayerMask layerMask;
        public float minNormalAngle;
        public float maxNormalAngle;

        public ContactFilter2D NoFilter()
        {
            this = new ContactFilter2D { useTriggers = true, layerMask = -1, maxNormalAngle = 359.9999f };
            return this;
        }

        public void SetLayerMask(LayerMask layerMask)
        {
            this.layerMask = layerMask;
            useLayerMask = true;
        }

        public void SetNormalAngle(float minNormalAngle, float maxNormalAngle)
        {
            this.minNormalAngle = minNormalAngle;
            this.maxNormalAngle = maxNormalAngle;
            useNormalAngle = true;
        }

        /// <summary>
        /// useDepth is never read here, so the filter never tests depth; Unity's filter also checks
        /// the collider's z position against its minDepth and maxDepth.
        /// </summary>
        internal bool Passes(Collider2D other, bool trigger, Vector2? normal)
        {
            if ((trigger || other.isTrigger) && !useTriggers || useLayerMask && (layerMask.value & (1 << other.gameObject.layer)) == 0)
            {
                return false;
            }
            if (!useNormalAngle || normal == null)
            {
                return true;
            }
            float angle = Mathf.Atan2(normal.Value.y, normal.Value.x) * Mathf.Rad2Deg;
            angle = angle < 0f ? angle + 360f : angle;
            bool within = false;
            for (float a = angle - 360f; a <= angle + 360f; a += 360f)
            {
                within |= a >= minNormalAngle && a <= maxNormalAngle;
            }
            return within != useOutsideNormalAngle;
        }
    }

    public struct ContactPoint2D
    {
        internal Collider2D m_Collider;
        internal Vector2 m_Normal;

        public Collider2D collider => m_Collider;

        public Vector2 normal => m_Normal;
    }

    public class Collision2D
    {
        internal Collider2D m_Collider;
        internal ContactPoint2D[] m_Contacts;

        public Collider2D collider => m_Collider;

        public Rigidbody2D rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;

        public ContactPoint2D[] contacts => (ContactPoint2D[])m_Contacts.Clone();

        public int GetContacts(ContactPoint2D[] contacts)
        {
            int n = Math.Min(contacts.Length, m_Contacts.Length);
            Array.Copy(m_Contacts, contacts, n);
            return n;
        }
    }

    public struct LayerMask
    {
        static readonly string[] s_Names = new string[32];
        int m_Mask;

        static LayerMask()
        {
            ResetLayerNames();
        }

        public int value
        {
            get => m_Mask;
            set => m_Mask = value;
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;

        public static implicit operator LayerMask(int mask) => new LayerMask { m_Mask = mask };

        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(s_Names, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                mask |= layer >= 0 ? 1 << layer : 0;
            }
            return mask;
        }

        // Host part: the project's layer names (Unity's Tags and Layers settings); Unity's built-in ones are set from the start.
        public static void SetLayerName(int layer, string name) => s_Names[layer] = name;

        public static void ResetLayerNames()
        {
            Array.Clear(s_Names, 0, 32);
            s_Names[0] = "Default";
            s_Names[1] = "TransparentFX";
            s_Names[2] = "Ignore Raycast";
            s_Names[4] = "Water";
            s_Names[5] = "UI";
        }
    }
}
