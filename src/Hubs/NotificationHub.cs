using Microsoft.AspNetCore.SignalR;

namespace WELSAREX.Web.SelfHosted.Hubs;

/// <summary>
/// Хаб уведомлений
/// </summary>
public class NotificationHub : Hub
{
}
