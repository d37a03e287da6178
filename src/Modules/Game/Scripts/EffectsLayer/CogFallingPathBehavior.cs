/*
 * Builds a straight path from above the screen down to a unit's position, entering at an angle
 * that is mirrored for player two. The base class then moves the object along that path.
 */
using UnityEngine;
public class CogFallingPathBehavior : CogPathFollowBehavior
{
    public float defaultRotation = 90;
    public float offsetRotation = 45;

    public void SetupTarget(CogCombatPlayerController attacker, CogUnitController unit)
    {
        if (attacker == CogCombatController.Instance.playerTwo)
        {
            offsetRotation *= -1;
        }

        float rotation = defaultRotation + offsetRotation;

        float RADS = 2 * Mathf.PI / 360;

        float angle = RADS * (rotation);

        end.x = unit.scaleBehavior.GetPosition().x;
        end.y = unit.scaleBehavior.GetPosition().y;

        start.y = Screen.height + 100;

        // The horizontal start follows from the angle. With 90 + 45 = 135 degrees, tan is -1, so a
        // drop of -800 gives a deviation of 800 and a start 800 pixels right of the unit. Player
        // two's 45 degrees places it 800 to the left.
        float pathDeviation = (end.y - start.y) / Mathf.Tan(angle);

        start.x = end.x + pathDeviation;

        velocity.x = (end.x - start.x) / duration;
        velocity.y = (end.y - start.y) / duration;

        scaleBehavior.SetPosition(new Vector3(start.x, start.y, 0));

        CogTransform.Rotate(new Vector3(0, 0, rotation));

        started = true;
    }
}
