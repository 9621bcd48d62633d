/*
 * Schedule details holding both an Hour enum value and a plain integer Hour. Date and DayOfWeek
 * are nullable, and DayOfWeek is System.DayOfWeek.
 */
using System;

namespace Torritix.Remediation.Agent.Common.DataModels
{
    public class Schedule
    {
        public int Id { get; set; }

        public string Expression { get; set; }

        public Occurrence Occurrence { get; set; }

        public DateTime? Date { get; set; }

        public Frequency Frequency { get; set; }

        public DayOfWeek? DayOfWeek { get; set; }

        public TimeOfDay TimeOfDay { get; set; }

        public Hour HourValue { get; set; }

        public int Hour { get; set; }
    }
}
