/*
 * Property-only data types: Answer inherits the AnswerState fields and adds an Answers payload of
 * two version strings.
 */
namespace Draderel.Common
{
    public class Answer : AnswerState
    {
        public Answers answer { get; set; }
    }

    public class Answers
    {
        public string maxVersion { get; set; }
        public string minVersion { get; set; }
    }


    public class AnswerState
    {
        public string key { get; set; }
        public int state { get; set; }
        /// <summary>
        /// An array, so one answer can carry several error strings at once.
        /// </summary>
        public string[] error { get; set; }
        public bool stop { get; set; }
    }
}
