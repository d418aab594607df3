using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DalviDex.Editor;
using PaintDotNet;
using PaintDotNet.Effects;
using RotationMaker.Pdn;
using Xunit;

namespace RotationMaker.Tests
{
    public class PluginTests
    {
        [Fact]
        public void RenderCopiesEachRegionOfInterestAndLeavesTheRest()
        {
            var src = new Surface(4, 3);
            var dst = new Surface(4, 3);
            for (int y = 0; y < 3; y++)
                for (int x = 0; x < 4; x++)
                {
                    src[x, y] = Color.FromArgb(255, x * 10, y * 10, 7);
                    dst[x, y] = Color.White;
                }
            Rectangle[] rois = { new Rectangle(0, 0, 4, 3), new Rectangle(0, 0, 2, 1), new Rectangle(3, 1, 1, 2) };

            new RotationMakerEffect().Render(null, new RenderArgs(dst), new RenderArgs(src), rois, 1, 2);

            for (int y = 0; y < 3; y++)
                for (int x = 0; x < 4; x++)
                {
                    bool copied = rois[1].Contains(x, y) || rois[2].Contains(x, y);
                    // Compared as ARGB integers because Color equality also compares whether a
                    // color is named, and Color.White is named while FromArgb colors are not.
                    Assert.Equal((copied ? src[x, y] : Color.White).ToArgb(), dst[x, y].ToArgb());
                }
        }

        [Fact]
        public void LauncherOpensTheEditorThenClosesItselfWithCancel()
        {
            var effect = new RotationMakerEffect();
            Assert.Equal("Rotation Maker", effect.Name);
            Assert.Equal(EffectFlags.Configurable, effect.Options.Flags);
            bool editorSeen = false;
            using (EffectConfigDialog dialog = effect.CreateConfigDialog())
            using (var timer = new Timer { Interval = 100 })
            {
                // Closes whatever the launcher opened: the editor, or the error message instead.
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != dialog).ToArray())
                    {
                        editorSeen |= f is MainForm;
                        f.Close();
                    }
                };
                timer.Start();
                // The token exists as soon as the dialog is constructed, before ShowDialog loads
                // it.
                Assert.NotNull(dialog.EffectToken);
                Assert.Equal(DialogResult.Cancel, dialog.ShowDialog());
            }
            // Only set if a MainForm was among the forms the timer closed. An error box shown in
            // place of the editor would leave it false.
            Assert.True(editorSeen);
        }
    }
}
