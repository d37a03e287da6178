/*
 * Shows a health bar over a damaged unit and shrinks it from the health before the hit to the
 * health after it. It destroys itself after displayTime. SetPosition projects the world position
 * to a screen point, and SetScale undoes a negative x scale so the bar is not mirrored.
 */
using UnityEngine;

public class CogDamagedVisualBehavior : CogHotSpotFollowBehavior
{
    private Transform healthBar;
    private CogScaleTransformBehavior healthBarScaleBehavior;

    protected override void Awake()
    {
        base.Awake();

        this.healthBar = this.CogTransform.FindChild("HealthBarFront");
        this.healthBarScaleBehavior = this.healthBar.GetComponent<CogScaleTransformBehavior>();
    }

    public void Display(CogUnitController damaged, int damage, float displayTime = 2)
    {
        // Cancelling the pending FinishAttack lets a repeated call restart the lifetime from the
        // latest hit.
        base.CancelInvoke("FinishAttack");
        _unit = damaged;
        int maxHitPoints = _unit.GetAttribute(CogConstants.UnitAttribute.MaximumHitPoints);
        int currentHitPoints = _unit.GetCurrentHitPoints();
        // With 100 maximum, 30 current and 20 damage, the bar starts at 0.5 and ends at 0.3. The
        // caps keep both values within 0 to 1.
        float initialHealth = Mathf.Min(1f, ((float) currentHitPoints + damage)/maxHitPoints);
        float finalHealth = Mathf.Max(0, ((float) currentHitPoints)/maxHitPoints);

        SetHealthBarSize(initialHealth);
        
        // CogUtil.TweenFloat drives SetHealthBarSize from the initial fraction to the final one.
        StartCoroutine(CogUtil.TweenFloat(SetHealthBarSize, initialHealth, finalHealth, 1f, 0));

        Invoke("FinishAttack", displayTime);
    }

    private void SetHealthBarSize(float newValue)
    {
        this.healthBarScaleBehavior.SetLocalScaleX(newValue);
    }

    protected override void SetScale()
    {
        base.SetScale();
        if (this.scaleBehavior.GetTotalScale().x < 0)
            this.scaleBehavior.ScaleBy(new Vector2(-1, 1));
    }

    protected override void SetPosition()
    {
        base.SetPosition();

        var newPosition = Camera.main.WorldToScreenPoint(this.CogTransform.position);
        newPosition.z = 0;
        this.scaleBehavior.SetPosition(newPosition);
    }

    private void FinishAttack()
    {
        Destroy(this.gameObject);
    }
}
