/*
 * Registers a configurable effect whose static constructor installs the resolver before any
 * instance or dialog exists. The dialog launches the editor, and Render copies source to
 * destination unchanged.
 */
using System.Drawing;
using PaintDotNet;
using PaintDotNet.Effects;

namespace RotationMaker.Pdn
{
    [PluginSupportInfo(typeof(PluginSupportInfo), DisplayName = "Rotation Maker")]
    public sealed class RotationMakerEffect : Effect
    {
        static RotationMakerEffect() { Resolver.Init(); }

        public RotationMakerEffect()
            : base("Rotation Maker", null, null, new EffectOptions { Flags = EffectFlags.Configurable })
        { }

        public override EffectConfigDialog CreateConfigDialog() => new LauncherDialog();

        public override void Render(EffectConfigToken parameters, RenderArgs dstArgs, RenderArgs srcArgs, Rectangle[] rois, int startIndex, int length)
        {
            // Only rois[startIndex] through rois[startIndex + length - 1] are copied, so each call
            // handles its slice.
            for (int i = startIndex; i < startIndex + length; i++)
                dstArgs.Surface.CopySurface(srcArgs.Surface, rois[i].Location, rois[i]);
        }
    }
}
