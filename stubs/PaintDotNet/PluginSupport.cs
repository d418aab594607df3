// A stand-in for Paint.NET, which is not here: the plug-in information types, with the members
// that the plug-in uses.
using System;

namespace PaintDotNet
{
    public interface IPluginSupportInfo
    {
        string Author { get; }
        string Copyright { get; }
        string DisplayName { get; }
        Version Version { get; }
        Uri WebsiteUri { get; }
    }

    /// <summary>Names the plug-in's IPluginSupportInfo type, which the host creates and reads.</summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public sealed class PluginSupportInfoAttribute : Attribute
    {
        public PluginSupportInfoAttribute(Type pluginSupportInfoType) => InfoType = pluginSupportInfoType;

        public Type InfoType { get; }
        public string DisplayName { get; set; }
    }
}
