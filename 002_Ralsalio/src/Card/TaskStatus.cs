using System;

namespace Ralsalio.Card
{
    /// <summary>
    /// Task filters. Active, Complete and Incomplete are tested as flags by the cards index;
    /// Completed is the name the Agent's task window uses for Complete, ReminderDue the name the Reminders
    /// job notifies it with for Reminder.
    /// </summary>
    [Flags]
    public enum TaskStatus
    {
        Any = 0,
        Active = 1,
        Complete = 2,
        Completed = Complete,
        Incomplete = 4,
        Pending = 8,
        OnGoing = 16,
        Reminder = 32,
        ReminderDue = Reminder
    }
}
