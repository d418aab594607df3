// A stand-in for Paint.NET, which is not here: the effect types, with the members that the
// plug-in uses and that a host calls.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PaintDotNet.Effects
{
    [Flags]
    public enum EffectFlags
    {
        None = 0,
        Configurable = 1
    }

    public sealed class EffectOptions
    {
        public EffectFlags Flags { get; set; }
    }

    public abstract class Effect
    {
        protected Effect(string name, Image image, string subMenuName, EffectOptions options)
        {
            Name = name;
            Options = options ?? new EffectOptions();
        }

        public string Name { get; }
        public EffectOptions Options { get; }

        /// <summary>Asked of a Configurable effect only.</summary>
        public virtual EffectConfigDialog CreateConfigDialog() => null;

        /// <summary>Renders rois[startIndex .. startIndex + length - 1] of src into dst.</summary>
        public abstract void Render(EffectConfigToken parameters, RenderArgs dstArgs, RenderArgs srcArgs, Rectangle[] rois, int startIndex, int length);
    }

    /// <summary>An effect's settings, copied whenever the host hands them on.</summary>
    public abstract class EffectConfigToken : ICloneable
    {
        protected EffectConfigToken() { }
        protected EffectConfigToken(EffectConfigToken copyMe) { }

        public abstract object Clone();
    }

    /// <summary>
    /// The dialog makes its token when created, fills itself from a copy when loaded, and reads
    /// the token back from itself when closed with OK.
    /// </summary>
    public class EffectConfigDialog : Form
    {
        protected EffectConfigToken theEffectToken;

        public EffectConfigDialog()
        {
            InitialInitToken();
        }

        public EffectConfigToken EffectToken => theEffectToken;

        protected virtual void InitialInitToken() { }
        protected virtual void InitTokenFromDialog() { }
        protected virtual void InitDialogFromToken(EffectConfigToken effectTokenCopy) { }

        protected override void OnLoad(EventArgs e)
        {
            InitDialogFromToken((EffectConfigToken)theEffectToken.Clone());
            base.OnLoad(e);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                InitTokenFromDialog();
            }
            base.OnFormClosing(e);
        }
    }
}
