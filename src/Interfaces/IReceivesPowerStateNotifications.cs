/*
 * Delivers suspend and resume power events to a receiver as one of two enum values.
 */
namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public enum PowerStateNotificationType
    {
        Suspended,
        Resumed
    }

    public interface IReceivesPowerStateNotifications
    {
        void ReceivePowerStateNotification(PowerStateNotificationType type);
    }
}
