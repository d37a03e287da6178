/*
 * Animates a gem that appears at a mine, swells and rises, then shoots upward while fading, and
 * finally hands itself to the mine and destroys its own object. InitGem must run first: it stores
 * the mine and offsets and hides the sprite. CollectFromMine then schedules four timed callbacks.
 * Each callback resets _startTime and switches _phase. Update derives scale, alpha and height from
 * the real time elapsed in the current phase. Offset adds the current rise to the stored offsets.
 * While _phase is still -1, Update changes nothing.
 */
using UnityEngine;

public class CogCollectingGemBehavior
    : CogMonoBehaviour
{
    private enum CollectingGemPhase
    {
        Spawn,
        Collect,
        Fire,
        Disappear
    }

    private static float TimeToSpawn = 0.25f;
    private static float TimeUntilFire = 0.4f;
    private static float TimeInAir = 0.4f;
    /// <summary>
    /// RiseAmount scales this by screen height, so it is 75 at 1080 pixels and 150 at 2160.
    /// </summary>
    private static float AmountToRise = 75f; // How much the gem raises in the air originally before it is taken there

    private CogMineController _mineTile;
    private float _startTime;
    /// <summary>
    /// Stays at -1 until Spawn runs, and that value matches no phase in Update.
    /// </summary>
    private int _phase = -1;

    private float _xOffset;
    private float _yOffset;
    private float _zOffset;

    private float _currentYPosition = 0f;

    private tk2dBaseSprite _gemSprite;

    public void InitGem(CogMineController mineTile, float xOffset, float yOffset, float zOffset)
    {
        // Places the gem at (-Screen.width, -Screen.height), outside the visible screen area.
        this.scaleBehavior.SetPosition(new Vector3(-Screen.width, -Screen.height, 0));
        this._gemSprite = CogTransform.FindChild("Gem").GetComponent<tk2dBaseSprite>();
        this._gemSprite.renderer.enabled = false;

        this._mineTile = mineTile;

        this._xOffset = xOffset;
        this._yOffset = yOffset;
        this._zOffset = zOffset;

        this._currentYPosition = 0;

        _startTime = Time.realtimeSinceStartup;
    }

    public Vector3 Offset
    {
        get { return new Vector3(_xOffset, _yOffset + _currentYPosition, _zOffset); }
    }

    /// <summary>
    /// With a delay of 0, the callbacks fire at 0, 0.25, 0.65 and 1.05 seconds.
    /// </summary>
    public void CollectFromMine(float delay)
    {
        this._startTime = Time.realtimeSinceStartup;

        // Invoke looks the methods up by name, so renaming Spawn, CollectGem, FireOffGem or
        // RemoveGem requires changing these strings too.
        this.Invoke("Spawn", delay);
        this.Invoke("CollectGem", TimeToSpawn + delay);
        this.Invoke("FireOffGem", TimeToSpawn + TimeUntilFire + delay);
        this.Invoke("RemoveGem", TimeToSpawn + TimeUntilFire + TimeInAir + delay);
    }

    private void Spawn()
    {
        this._startTime = Time.realtimeSinceStartup;
        this._phase = (int) CollectingGemPhase.Spawn;
    }

    private void CollectGem()
    {
        this._startTime = Time.realtimeSinceStartup;
        this._phase = (int) CollectingGemPhase.Collect;
    }

    private void FireOffGem()
    {
        if (_mineTile.mineShootGemSoundEffect != null)
        {
            CogSoundController.PlaySound(_mineTile.mineShootGemSoundEffect);
        }
        this._startTime = Time.realtimeSinceStartup;
        this._phase = (int) CollectingGemPhase.Fire;
    }

    protected override void Update()
    {
        base.Update();
        if (this._phase == (int) CollectingGemPhase.Spawn)
        {
            // Elapsed time is capped at a fraction of 1, so 0.1 s gives 0.4 scale and 0.4 alpha,
            // and anything past 0.25 s stays at 1.
            var amount = (Time.realtimeSinceStartup - this._startTime) / TimeToSpawn;
            if (amount > 1) amount = 1;

            _gemSprite.transform.GetComponent<CogScaleTransformBehavior>().SetLocalScale(amount);
            _gemSprite.color = new Color(_gemSprite.color.r, _gemSprite.color.g, _gemSprite.color.b, amount);
            if (!_gemSprite.renderer.enabled)
            {
                _gemSprite.renderer.enabled = true;
            }
        }
        else if (this._phase == (int) CollectingGemPhase.Collect)
        {
            // Over the 0.4 s phase the scale grows from 1 toward 2, and the height grows from 0
            // toward RiseAmount.
            var amount = (Time.realtimeSinceStartup - this._startTime) / TimeUntilFire;

            _gemSprite.transform.GetComponent<CogScaleTransformBehavior>().SetLocalScale(1 + amount);
            _currentYPosition = amount * RiseAmount;
        }
        else if (this._phase == (int) CollectingGemPhase.Fire)
        {
            // Alpha falls from 1 toward 0 while the height continues from RiseAmount toward twice
            // RiseAmount.
            var amount = (Time.realtimeSinceStartup - this._startTime) / TimeInAir;
            _gemSprite.color = new Color(_gemSprite.color.r, _gemSprite.color.g, _gemSprite.color.b, 1 - amount);
            _currentYPosition = RiseAmount + amount * RiseAmount;
        }
    }

    private void RemoveGem()
    {
        // The mine receives the gem before the object is destroyed.
        _mineTile.CollectResource(this);
        Destroy(this.gameObject);
    }

    private float RiseAmount
    {
        get { return AmountToRise*(Screen.currentResolution.height/1080f); }
    }
}
