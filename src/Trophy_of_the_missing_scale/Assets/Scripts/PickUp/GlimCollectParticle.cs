/*
 * Pulls a collectible particle toward the object named MainCharacter and pays its glim value into
 * the currency when its shrink timer runs out. Until seekDelay elapses, only the flare fades,
 * following the pre-seek curve, which starts at a random offset. After that, a force pulls the
 * body toward the player while shrinkTime falls from 1 to 0. The falling shrinkTime drives the
 * light alpha, the flare curve and the size of the graphic. Each frame the graphic is turned to
 * its velocity and stretched with speed.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

public class GlimCollectParticle : MonoBehaviour
{
    public Transform playerPos;
    public Rigidbody2D rb;
    public int nbGlimPerParticle = 1;
    private Vector3 initialScale;
    private float shrinkTime = 1;
    public float seekDelay;
    public float _seekSpeedMult;
    public Transform gfx;
    public SpriteRenderer lightsource;
    public SpriteRenderer flare;
    public AnimationCurve flareOpacityOverTime;
    public AnimationCurve flareOpacityOverTimeBeforeSeek;
    private float originalLightAlpha;
    private float _preSeekTime;

    // Start is called before the first frame update
    void Start()
    {
        if(rb == null)
        {
            rb = GetComponent<Rigidbody2D>();
        }
        initialScale = gfx.localScale;
        playerPos = GameObject.Find("MainCharacter").transform;
        originalLightAlpha = lightsource.color.a;
        _preSeekTime = Random.Range(0f, 0.5f);
    }

    // Update is called once per frame
    void Update()
    {
        seekDelay -= Time.deltaTime;
        if (seekDelay <= 0)
        {
            Color color = flare.color;
            color.a = flareOpacityOverTime.Evaluate(shrinkTime);
            flare.color = color;
            // Time.smoothDeltaTime scales the force so the pull stays steady when frame times
            // jitter.
            rb.AddForce((playerPos.position - this.transform.position).normalized * _seekSpeedMult * Time.smoothDeltaTime);
            shrinkTime -= Time.deltaTime;
            lightsource.color = new Color(lightsource.color.r, lightsource.color.g, lightsource.color.b, originalLightAlpha * shrinkTime);

        }
        else
        {
            _preSeekTime += Time.deltaTime;
            Color color = flare.color;
            color.a = flareOpacityOverTimeBeforeSeek.Evaluate(_preSeekTime);
            flare.color = color;
        }
        Vector2 originpos = Vector2.zero;


        Vector2 vel = rb.velocity;
        gfx.rotation = Quaternion.Euler(0, 0, 90 + Mathf.Atan2(vel.y - originpos.y, vel.x - originpos.x) * 180 / Mathf.PI);
        // Speed maps to 0–1 over 0–10 units per second. At speed 5 with shrinkTime 1, the width
        // becomes 0.75 and the height 2.5 of initialScale.x.
        float pct = Mathf.Clamp(rb.velocity.magnitude / 10, 0f, 1f);
        gfx.localScale = new Vector3(Mathf.Lerp(shrinkTime * initialScale.x, shrinkTime * initialScale.x * 0.5f, pct), Mathf.Lerp(shrinkTime * initialScale.x, shrinkTime * initialScale.x * 4, pct), 1);

        // Destroying the object right after paying ensures its glim is added once.
        if (shrinkTime <= 0)
        {
            GameUtil.CurrencyManager.currency += nbGlimPerParticle;

            Destroy(this.gameObject);
        }
    }
}
