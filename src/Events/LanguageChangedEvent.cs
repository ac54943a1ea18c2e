using Lantatro.App.Models;
using Prism.Events;

namespace Lantatro.App.Events
{
    /// <summary>
    ///     语言切换/改变事件
    /// </summary>
    public class LanguageChangedEvent : PubSubEvent<Language>
    {
    }
}
