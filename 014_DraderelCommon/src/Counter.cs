/*
 * Tracks progress toward a maximum: Inc adds to Count, Left is Maximum minus Count, and Finished
 * turns true once Left drops below 1.
 */
namespace Draderel.Common
{
    public class Counter
    {
        public int Count { get; private set; }
        public int Maximum { get; private set; }

        public bool Finished
        {
            get
            {
                return this.Left < 1;
            }
        }

        public int Left
        {
            get
            {
                return this.Maximum - this.Count;
            }
        }

        public void Inc(int val)
        {
            this.Count = this.Count + val;
        }
        /// <summary>
        /// Sets Maximum to whatever Count has reached, so Left becomes 0 and Finished is true from
        /// then on.
        /// </summary>
        public void Finish()
        {
            this.Maximum = this.Count;
        }

        public Counter(int max)
        {
            this.Count = 0;
            this.Maximum = max;
        }
    }
}
