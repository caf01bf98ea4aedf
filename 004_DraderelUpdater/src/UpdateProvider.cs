/*
 * Holds a static list of Update objects and applies them one by one, in ascending UpdateNumber,
 * when ApplyUpdates is called.
 */
using System.Collections.Generic;
using System.Linq;

namespace Draderel.Updater
{
    public static class UpdateProvider
    {
        private static List<Update> updates = new List<Update>();

        static UpdateProvider()
        {
            InitializeUpdates();

            // The sort runs once, in the static constructor, before any ApplyUpdates call.
            updates = updates.OrderBy(u => u.UpdateNumber).ToList();
        }

        private static void InitializeUpdates()
        {

        }

        public static void ApplyUpdates()
        {
            foreach (Update update in updates)
            {
                update.Apply();
            }
        }
    }
}
