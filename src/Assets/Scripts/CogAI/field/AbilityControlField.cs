/*
 * Control field for an ability that creates an empty Field when constructed.
 */
namespace CogAI
{
    public class AbilityControlField : ControlField
    {
        private CogAbility ability;
        private Field field;

        public AbilityControlField(CogAbility ability)
        {
            field = new Field();
        }
    }
}
