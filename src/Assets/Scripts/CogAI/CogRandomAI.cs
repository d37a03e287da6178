/*
 * Bot variant that gives every unit an InteractMineBrain built with 10.
 */
namespace CogAI
{
	public class CogRandomAI : CogBot
	{
        protected override UnitBrain GetNewBrain(CogUnitController subject)
        {
            return new InteractMineBrain(subject, 10);
        }
    }
}
