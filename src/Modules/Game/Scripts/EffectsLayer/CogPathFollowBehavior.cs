/*
 * Moves the object at a constant velocity for duration seconds once a subclass has set start, end,
 * velocity and started. Particle emission is held off until the motion begins.
 */
using UnityEngine;
using CogNetwork;

public class CogPathFollowBehavior : CogMonoBehaviour
{
    protected Vector2 start, end, velocity;
    protected float elapsed;
    public float duration = 2;
    protected bool started;
    protected bool done;
    private int _delayEmit = 0;
    private bool _particlesInitialized;
    private bool _particleEmitterInitialState;
    private bool _particleSystemInitialState;

    protected override void Awake()
    {
        base.Awake();
        // Emission is switched off and its original setting stored, so particles don't emit while
        // the object is parked off screen and the setting can be restored later.
        if (gameObject.particleEmitter != null)
        {
            _particleEmitterInitialState = gameObject.particleEmitter.emit;
            gameObject.particleEmitter.emit = false;
        }
        if (gameObject.particleSystem != null)
        {
            _particleSystemInitialState = gameObject.particleSystem.enableEmission;
            gameObject.particleSystem.enableEmission = false;
        }
        scaleBehavior.SetPosition(new Vector3(-Screen.width, -Screen.height, 0));
    }

    public void ResetInitialEmit()
    {
        if (gameObject.particleEmitter != null)
        {
            gameObject.particleEmitter.emit = _particleEmitterInitialState;
        }
        if (gameObject.particleSystem != null)
        {
            gameObject.particleSystem.enableEmission = _particleSystemInitialState;
        }
    }

    protected override void Update()
    {
        base.Update();

        if (!started || done)
        {
            return;
        }

        // Advances by velocity times frame time until elapsed exceeds duration, so the last frame
        // can carry it slightly past end.
        scaleBehavior.AddToLocalPosition(new Vector3(velocity.x * Time.deltaTime, velocity.y * Time.deltaTime, 0));

        elapsed += Time.deltaTime;
        if (elapsed > duration)
        {
            done = true;
        }

        if (!_particlesInitialized)
        {
            // Emission is restored on the second moving frame, after one frame of movement.
            if (_delayEmit == 1)
            {
                ResetInitialEmit();
                _particlesInitialized = true;
            }
            _delayEmit++;
        }
    }
}
