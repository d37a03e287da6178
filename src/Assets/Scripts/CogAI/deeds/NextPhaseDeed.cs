/*
 * Hands the turn over by starting the next game phase, with both flags false.
 */
namespace CogAI
{
    public class NextPhaseDeed : Deed
    {
        public NextPhaseDeed()
        {
        }

        public override float execute()
        {
            CogGamePhaseController.Instance.StartNextPhase(false, false);
            return 1;
        }
    }
}
