using UnityEngine;

// A kinda hacky class for hot spots followers, this basically just sets the location once instead of constantly trying to update.
public class CogHotSpotStationaryBehavior : CogHotSpotFollowBehavior
{
    private bool _hasSetPosition;
    private bool _hasSetScale;

    protected override void SetPosition()
    {
        if (!_hasSetPosition)
        {
            this._hasSetPosition = true;
            base.SetPosition();
        }
    }

    protected override void SetScale()
    {
        if (!_hasSetScale)
        {
            this._hasSetScale = true;
            base.SetScale();
        }
    }
}
