/*
 * Supplies the plugin metadata Paint.NET displays. Every text field is a fixed string, and the
 * version is read from this assembly.
 */
using System;
using System.Reflection;
using PaintDotNet;

namespace RotationMaker.Pdn
{
    public class PluginSupportInfo : IPluginSupportInfo
    {
        public string Author => "Rotation Maker";
        public string Copyright => "Rotation Maker";
        public string DisplayName => "Rotation Maker";
        public Version Version => typeof(PluginSupportInfo).Assembly.GetName().Version;
        public Uri WebsiteUri => new Uri("https://tools.example");
    }
}
