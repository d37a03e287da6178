/*
 * Base for one bot action; execute carries it out and returns the seconds the sequencer should
 * wait, to which the sequencer adds one more.
 */
namespace CogAI
{
    public abstract class Deed
    {
        public abstract float execute();
    }
}
