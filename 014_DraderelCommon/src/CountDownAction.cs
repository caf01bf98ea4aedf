/*
 * Runs a callback once a counted number of CountDown calls has arrived, the object is armed and
 * enough of those calls reported success. Arm may come before or after the last CountDown;
 * whichever call completes the conditions runs the action inside the lock.
 */
using System;

namespace Draderel.Common
{
    public class CountDownAction
    {
        public int Count { get; private set; }

        public Action Action { get; private set; }

        public int MinSuccessLimit { get; private set; }

        public int SucceededCallbacks { get; private set; }

        public bool Armed { get; private set; }

        public CountDownAction(int count, Action action, int minSuccessLimit = 0)
        {
            this.Count = count;
            this.Action = action;
            this.MinSuccessLimit = minSuccessLimit;
        }

        /// <summary>
        /// At zero the call is ignored, success flag included. Example: count 2, limit 1:
        /// CountDown(true), Arm(), CountDown(false) fires.
        /// </summary>
        public void CountDown(bool success = false)
        {
            lock (this)
            {
                if (this.Count > 0)
                {
                    this.Count--;
                    this.Check(success);
                }
            }
        }

        public void CountUp()
        {
            lock (this)
            {
                this.Count++;
            }
        }

        public void Arm()
        {
            lock (this)
            {
                this.Armed = true;
                this.Check(false);
            }
        }

        private void Check(bool success)
        {
            if (success)
            {
                this.SucceededCallbacks++;
            }
            if (this.Armed && this.Count == 0 &&
                this.SucceededCallbacks >= this.MinSuccessLimit)
            {
                this.Action();
            }
        }
    }
}
