/*
 * Holds a task's payment state, enabled flag, retry count, limit, deadline, subject and remarks as
 * plain read-write properties. None of the setters checks its value, so Retries and Limit accept
 * any int, and the strings stay null until they are assigned.
 */
using System;

namespace App
{
    public class TaskRecord
    {

        private LicenseState state;
        public LicenseState State { get => state; set => state = value; }

        private bool isEnabled;
        public bool IsEnabled { get => isEnabled; set => isEnabled = value; }

        private int retries;
        public int Retries { get => retries; set => retries = value; }

        private int limit;
        public int Limit { get => limit; set => limit = value; }

        private DateTime deadline;
        public DateTime Deadline { get => deadline; set => deadline = value; }

        private string subject;
        public string Subject { get => subject; set => subject = value; }

        private string remarks;
        public string Remarks { get => remarks; set => remarks = value; }


    }
}
