/*
 * Animates thrown debris: a random Rigidbody2D drift moves it across the ground while Update
 * simulates a separate height under gravity and offsets only the sprite. Each landing reverses and
 * damps the vertical speed; once a bounce is too weak, the drift stops and DestroyDebris fades the
 * sprite and shadow and then deactivates the object.
 */
using UnityEngine;
using DG.Tweening;
using UnityToolbag;

public class Debris : CacheBehaviour {

    float gravity = -9.81f;
    private CrossingSouls.ObjectWorldPosition _worldPosition;
    private float velocity;
    private float initialVelocity;
    private float height;
    private float rotation;
    bool sleep = true;
    public float bounciness = 0.75f;
    public float maxVelocityRange;
    public float minVelocityRange;

    public bool rotate=true;

    void OnEnable()
    {
        _worldPosition = GetComponent<CrossingSouls.ObjectWorldPosition>();
        rigidbody2D.velocity = Random.insideUnitCircle * 2;
        initialVelocity = Random.Range(maxVelocityRange, minVelocityRange);
        velocity = initialVelocity;
        sleep = false;

    }

    void Update()
    {
        if (!sleep)
        {
            velocity = velocity + gravity * Time.deltaTime;
            height += velocity * Time.deltaTime;

            rotation += Mathf.Abs(velocity) * Time.deltaTime;
            _worldPosition.SpriteTransform.localPosition = new Vector3(0, height, 0);
            // Rotate adds the running rotation total each frame, so the turn per frame keeps
            // growing while it moves.
            if (rotate) _worldPosition.SpriteTransform.Rotate(0, 0, rotation);

            if (height < 0)
            {
                _worldPosition.SpriteTransform.localPosition = Vector3.zero;
                height = 0;
                velocity = velocity * bounciness * -1;

                // With bounciness 0.75 the limit is 0.25: landing at -2 becomes 1.5 and bounces
                // on, while landing at -0.3 becomes 0.225 and stops.
                if (velocity < 1 - bounciness)
                {
                    sleep = true;
                    rigidbody2D.velocity = Vector2.zero;
                    DestroyDebris();
                }
            }

        }

    }

    void DestroyDebris()
    {
        // OnKill sets the colour back to white after the fade, so the renderer is opaque the next
        // time the object is enabled.
        if(_worldPosition.SpriteRenderer!=null)
            _worldPosition.SpriteRenderer.DOFade(0, 1.5f).SetDelay(1.5f).OnComplete(()=>{this.gameObject.SetActive(false);}).OnKill(()=> _worldPosition.SpriteRenderer.color = Color.white).Play();

        if (_worldPosition.ShadowRenderer != null) _worldPosition.ShadowRenderer.DOFade(0, 1.5f).SetDelay(1.5f).OnComplete(() => { this.gameObject.SetActive(false); }).OnKill(() => _worldPosition.ShadowRenderer.color = Color.white).Play();
    }
}
