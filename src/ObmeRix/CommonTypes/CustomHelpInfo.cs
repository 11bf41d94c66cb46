/*
 * Exposes optional help text, tooltip and URL, each looked up by registry value name whenever its
 * property is read, possibly null.
 */
namespace BelraVex.ObmeRix.CommonTypes;

public static class CustomHelpInfo
{
    public static string? Text => EnvironmentUtils.GetRegistryCustomHelpValue("HelpText");

    public static string? ToolTip => EnvironmentUtils.GetRegistryCustomHelpValue("HelpToolTip");

    public static string? Url => EnvironmentUtils.GetRegistryCustomHelpValue("HelpUrl");
}
