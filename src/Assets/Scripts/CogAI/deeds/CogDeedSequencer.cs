/*
 * Runs queued deeds one at a time with a cooldown. ExecuteNext pops and runs a deed only once the
 * game's fixed time has reached the stored timeout, then sets the timeout to the deed's returned
 * duration plus one second from now. The timeout starts at the construction time, so the first
 * deed can run at once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CogAI
{
    public class CogDeedSequencer
    {
        private Queue<Deed> _deeds;
        private Deed active;
        float timeout;

        public CogDeedSequencer()
        {
            _deeds = new Queue<Deed>();
            timeout = Time.fixedTime;
        }

        public void Push(Deed deed)
        {
            lock (_deeds)
            {
                _deeds.Enqueue(deed);
            }
        }

        private Deed Pop()
        {
            if (_deeds.Count > 0)
                return _deeds.Dequeue();
            return null;
        }

        public bool Ready()
        {
            return timeout <= Time.fixedTime;
        }

        public bool ExecuteNext()
        {
            if (Ready() == false)
            {
                return false;
            }

            if (_deeds.Count <= 0)
            {
                return false;
            }

            active = Pop();
            if (active == null)
            {
                return false;
            }

            // A deed returning 1.5 at fixed time 10 holds off the next one until 12.5.
            timeout = Time.fixedTime + active.execute() + 1;
            return true;
        }
    }
}
