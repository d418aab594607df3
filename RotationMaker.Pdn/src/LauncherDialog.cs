/*
 * Provides an invisible configuration dialog that opens the external editor as soon as it is shown
 * and then closes itself with Cancel. The token carries no settings, so all three token hooks are
 * empty. Any exception from opening the editor is caught and shown in a message box with its text,
 * so it never leaves OnShown.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using PaintDotNet;
using PaintDotNet.Effects;

namespace RotationMaker.Pdn
{
    /// <summary>
    /// Holds no values; Clone returns a new empty token through the private copy constructor.
    /// </summary>
    internal sealed class LauncherToken : EffectConfigToken
    {
        public LauncherToken() { }
        private LauncherToken(LauncherToken other) : base(other) { }
        public override object Clone() => new LauncherToken(this);
    }

    internal sealed class LauncherDialog : EffectConfigDialog
    {
        public LauncherDialog()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            // The borderless 1x1 window is placed far off screen, so it stays unseen while it
            // exists only to reach OnShown.
            Location = new Point(-32000, -32000);
            Size = new Size(1, 1);
        }

        protected override void InitialInitToken() => theEffectToken = new LauncherToken();
        protected override void InitTokenFromDialog() { }
        protected override void InitDialogFromToken(EffectConfigToken effectTokenCopy) { }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            try
            {
                OpenEditor();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Не удалось запустить Rotation Maker: " + ex.Message + "\nПроверьте, что рядом с RotationMaker.Pdn.dll лежит папка RotationMaker из архива.",
                    "Rotation Maker");
            }
            // Closing is queued with BeginInvoke so it runs after OnShown returns; Cancel is set
            // whether the editor opened or failed.
            BeginInvoke(new Action(() => { DialogResult = DialogResult.Cancel; Close(); }));
        }

        // Отдельный метод: Resolver ставит AssemblyResolve ДО вызова DalviDex.Editor.PluginHost
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OpenEditor() => DalviDex.Editor.PluginHost.Show();
    }
}
