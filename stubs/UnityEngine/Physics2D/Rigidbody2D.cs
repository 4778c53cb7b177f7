// Stand-in for UnityEngine.Rigidbody2D and its enums (Unity engine): a body that the 2D physics step moves by its
// velocity, gravity, forces and MovePosition targets; a dynamic one then stops against solid colliders (Physics2D).
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D
    {
        Dynamic = 0,
        Kinematic = 1,
        Static = 2
    }

    public enum RigidbodyInterpolation2D
    {
        None = 0,
        Interpolate = 1
    }

    [System.Flags]
    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezePositionX = 1,
        FreezePositionY = 2
    }

    public enum RigidbodySleepMode2D
    {
        NeverSleep = 0,
        StartAwake = 1
    }

    public sealed class Rigidbody2D : Component
    {
        Vector2 m_Force;
        Vector2? m_MoveTarget;

        Rigidbody2D()
        {
            Physics2D.Register(this);
        }

        public RigidbodyType2D bodyType { get; set; }

        public bool isKinematic
        {
            get => bodyType == RigidbodyType2D.Kinematic;
            set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
        }

        public bool simulated { get; set; } = true;

        public Vector2 velocity { get; set; }

        public float gravityScale { get; set; } = 1f;

        public float mass { get; set; } = 1f;

        public float drag { get; set; }

        /// <summary>
        /// Stored only and never read, so rendered positions are not smoothed between steps as
        /// Unity does with Interpolate.
        /// </summary>
        public RigidbodyInterpolation2D interpolation { get; set; }

        public RigidbodyConstraints2D constraints { get; set; }

        /// <summary>
        /// Also stored only: bodies never sleep here, whereas Unity lets a StartAwake body fall
        /// asleep once it comes to rest.
        /// </summary>
        public RigidbodySleepMode2D sleepMode { get; set; } = RigidbodySleepMode2D.StartAwake;

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public void MovePosition(Vector2 position) => m_MoveTarget = position;

        public void AddForce(Vector2 force) => m_Force += force;

        public int GetAttachedColliders(Collider2D[] results) =>
            Physics2D.Fill(GetComponentsInChildren<Collider2D>().Where(c => c.IsLive && c.attachedRigidbody == this), results);

        public bool IsTouching(Collider2D collider, ContactFilter2D contactFilter) =>
            Physics2D.ContactsOf(collider).Any(c => c.other.attachedRigidbody == this && contactFilter.Passes(collider, c.trigger, -c.normal));

        internal void Integrate(float dt)
        {
            Vector2 force = m_Force;
            Vector2? target = m_MoveTarget;
            m_Force = Vector2.zero;
            m_MoveTarget = null;
            if (bodyType == RigidbodyType2D.Static)
            {
                velocity = Vector2.zero;
                return;
            }
            Vector2 v = velocity;
            if (bodyType == RigidbodyType2D.Dynamic)
            {
                v += (Physics2D.gravity * gravityScale + (mass > 0f ? force / mass : Vector2.zero)) * dt;
                v *= 1f / (1f + dt * drag);
            }
            if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0)
            {
                v.x = 0f;
            }
            if ((constraints & RigidbodyConstraints2D.FreezePositionY) != 0)
            {
                v.y = 0f;
            }
            velocity = v;
            position = target ?? position + v * dt;
        }
    }
}
