/*
 * Event message types share PowerAssistBaseEvent, whose constructor takes the event's name. Every
 * derived class passes nameof of itself, so EventName always equals the concrete class name and
 * events can be told apart by that string. ThrowerClientId reads "Not Set" until a sender assigns
 * it. MessageNotification and UpsConnectionStatusNotify carry extra data; the other types carry
 * only the base fields.
 */
extern alias Lorlara;
using Lorlara::Lorlara.PowerAssist.Contracts.Data;
using Lorlara::Lorlara.PowerAssist.Contracts.Data.Responses;
using Lorlara::Lorlara.PowerAssist.Contracts.Data.Ups;
using Lorlara::Lorlara.PowerAssist.Contracts.Data.Logs;
using Lorlara::Lorlara.PowerAssist.Contracts.Data.Wifi.v1;

namespace Ups.MonitoringClient.Eventing.Events.Events;

public class CancelShutdownNotify : PowerAssistBaseEvent
{
    public CancelShutdownNotify() : base(nameof(CancelShutdownNotify))
    {
    }
}

public class ConfigurationChangedNotify : PowerAssistBaseEvent
{
    public ConfigurationChangedNotify() : base(nameof(ConfigurationChangedNotify))
    {
    }
}
    
public class MessageNotification : PowerAssistBaseEvent
{
    public MessageNotification() : base(nameof(MessageNotification))
    {
    }
        
    public MessageNotificationType MessageNotificationType { get; set; }
    public NotificationLevel Level { get; set; }
    public string? Title { get; set; }
    public string? Message { get; set; }
    /// <summary>
    /// Levels rise in severity from 0 to 2, and the explicit values keep each level's number fixed
    /// even if the members are reordered.
    /// </summary>
    public enum NotificationLevel
    {
        Information = 0,
        Warning = 1,
        Critical = 2
    }
}

public class PowerAssistBaseEvent
{
    public PowerAssistBaseEvent(string eventName)
    {
        EventName = eventName;
    }
    
    public string ThrowerClientId { get; set; } = "Not Set";
    public string EventName { get; init; }
}

public class UpsConnectionStatusNotify : PowerAssistBaseEvent
{
    public MessageNotificationType NotificationType { get; init; }
    /// <summary>
    /// The notification type must be given here and is init-only, so it cannot change after
    /// construction.
    /// </summary>
    public UpsConnectionStatusNotify(MessageNotificationType notificationType) : base(nameof(UpsConnectionStatusNotify))
    {
        NotificationType = notificationType;
    }
}

public class UpsDataLogUpdate : PowerAssistBaseEvent
{
    public UpsDataLogUpdate() : base(nameof(UpsDataLogUpdate))
    {
    }
}
    
public class UpsEventLogUpdate : PowerAssistBaseEvent
{
    public UpsEventLogUpdate() : base(nameof(UpsEventLogUpdate))
    {
    }
}

public class UpsInformationNotify : PowerAssistBaseEvent
{
    public UpsInformationNotify() : base(nameof(UpsInformationNotify))
    {
    }
}
