using System.ComponentModel;

public class CogEffectConstants
{
    // This enum is used to define the UITarget object that the effect should be parented to
    // When the value is left to None, then the effect will be placed on the map on the closed valid tile as
    // defined by the ITargetable Object
    // Constant should be used to specificalty define a GameObject string that will remain active
    public enum UITarget
    {
        /// <summary>
        /// None is value 0, so an unassigned UITarget field or default(UITarget) is None.
        /// </summary>
        [Description("None")]
        None,
        [Description("Player1AvatarFrame")]
        Player1Avatar,
        [Description("Player2AvatarFrame")]
        Player2Avatar,
        /// <summary>
        /// Description text is separate from the member name; renaming HandTray still leaves
        /// "DeckBackground".
        /// </summary>
        [Description("DeckBackground")]
        HandTray,
        [Description("ActionPointsLabel")]
        AP,
        [Description("UseUniqueName")]
        UniqueName,
        [Description("Dynamic")]
        Dynamic,
        [Description("Constant")]
        Constant
    }
}
