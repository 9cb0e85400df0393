/*
 * Holds one session's access level, title, creation date, priority, owner and notes as plain
 * read-write properties. The constructor gives each property a starting value through its setter.
 */
using System;
using Resources;

namespace App
{
    public class SessionInfo
    {
        private AccessLevel level;
        private string title;
        private DateTime created;//date added
        private int priority;
        private string owner;
        private string notes;

        public AccessLevel Level { get => level; set => level = value; }

        public string Title { get => title; set => title = value; }

        public DateTime Created { get => created; set => created = value; }

        public int Priority { get => priority; set => priority = value; }

        public string Owner { get => owner; set => owner = value; }

        public string Notes { get => notes; set => notes = value; }
        
        /// <summary>
        /// Level starts at AccessLevel.A, Created at DateTime.MinValue and Priority at zero, and
        /// the three text properties take Strings.E(), until a caller assigns them.
        /// </summary>
        public SessionInfo()
        {
            Level = AccessLevel.A;
            Title = Strings.E();
            Created = DateTime.MinValue;
            Priority = 0;
            Owner = Strings.E();
            Notes = Strings.E();
        }

        
    }
}
