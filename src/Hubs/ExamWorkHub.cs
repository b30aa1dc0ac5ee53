using Microsoft.AspNetCore.SignalR;

namespace WELSAREX.Web.SelfHosted.Hubs;

/// <summary>
/// Хаб экзаменационной работы
/// </summary>
public class ExamWorkHub : Hub
{
}
