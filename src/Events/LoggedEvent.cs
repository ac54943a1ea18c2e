using Prism.Events;

namespace Lantatro.App.Events
{
    /// <summary>
    ///     登录成功事件
    /// </summary>
    public class LoggedEvent : PubSubEvent
    {
    }
}
