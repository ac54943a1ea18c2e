/*
 * Looks up a string resource by key and fills its placeholders with the given arguments; missing
 * or non-string entries give an empty string.
 */
using System.Windows;

namespace Lantatro.App.Services;

public class I18nService
{
    private readonly ResourceDictionary _resources;

    public I18nService(ResourceDictionary resources)
    {
        _resources = resources;
    }

    public string L(string key, params object[] args)
    {
        if (_resources[key] is string text)
        {
            return string.Format(text, args);
        }
        return string.Empty;
    }
}
