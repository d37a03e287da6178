using UnityEngine;

/// <summary>
/// On a projectile effect: flies from its source (a unit, or above the target for a Location origin) to the target
/// over the projectile's duration, then plays the projectile's end effect on the target and goes.
/// </summary>
public class CogProjectileBehavior : CogPathFollowBehavior
{
    private CogConstants.ProjectileInfo _projectileInfo;
    private CogUnitController _source;
    private CogUnitController _target;

    public void FireProjectile(CogConstants.ProjectileInfo projectileInfo, CogUnitController target)
    {
        Vector3 from = target.scaleBehavior.GetPosition();
        from.y += projectileInfo.StartLocationHeightOffset;
        Fire(from, null, projectileInfo, target);
    }

    public void FireProjectile(CogUnitController source, CogConstants.ProjectileInfo projectileInfo, CogUnitController target)
    {
        Fire(source.scaleBehavior.GetPosition() + projectileInfo.sourceOffset, source, projectileInfo, target);
    }

    private void Fire(Vector3 from, CogUnitController source, CogConstants.ProjectileInfo projectileInfo, CogUnitController target)
    {
        _projectileInfo = projectileInfo;
        _source = source;
        _target = target;

        Vector3 to = target.scaleBehavior.GetPosition() + projectileInfo.targetOffset;
        start = new Vector2(from.x, from.y);
        end = new Vector2(to.x, to.y);
        duration = projectileInfo.duration;
        velocity = (end - start) / duration;

        scaleBehavior.SetPosition(from);
        started = true;
    }

    protected override void Update()
    {
        base.Update();
        if (!done)
        {
            return;
        }

        if (_target != null && !string.IsNullOrEmpty(_projectileInfo.effectEndPrefab))
        {
            CogCombatUtil.ApplyEffect(_target, _projectileInfo.effectEndPrefab, _source != null ? _source : _target);
        }
        _target = null;
        CogUtil.DestroyWithNotification(gameObject);
    }
}
