// Stand-in for Mindscape.Raygun4Net (not served by any registry): the user a crash report is sent for.
namespace Mindscape.Raygun4Net.Messages
{
    public class RaygunIdentifierMessage
    {
        /// <param name="user">Identifies the user; becomes <see cref="Identifier" /></param>
        public RaygunIdentifierMessage(string user)
        {
            Identifier = user;
        }

        public string Identifier { get; set; }

        public bool IsAnonymous { get; set; }

        public string FullName { get; set; }

        public string Email { get; set; }
    }
}
