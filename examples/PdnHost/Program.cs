/*
 * Loads the RotationMaker.Pdn.dll assembly from the Effects folder beside the executable and
 * handles every concrete Effect type found in it. For each one it prints the display name, version
 * and author from the type's plug-in info and copies the image file into a Surface pixel by pixel.
 * It then renders the effect over the whole image and, when the result is OK, writes the output
 * back over the same file in its original format. A configurable effect renders with its dialog's
 * token before the dialog is shown, while any other effect renders with a null token. Each pass
 * ends by printing whether the file's bytes changed.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PaintDotNet;
using PaintDotNet.Effects;

namespace PdnHost
{
    /// <summary>
    /// Пример хоста: делает за Paint.NET его часть – загружает эффекты из папки Effects и
    /// применяет их к файлу изображения.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            // Without a file argument the host prints its usage line and exits with code 1; a
            // normal run returns 0.
            if (args.Length < 1)
            {
                Console.WriteLine("Использование: PdnHost.exe <файл изображения>");
                return 1;
            }
            Application.EnableVisualStyles();
            string file = args[0];
            string effects = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Effects");
            Assembly plugin = Assembly.LoadFrom(Path.Combine(effects, "RotationMaker.Pdn.dll"));

            // Keeps only concrete Effect subclasses, because each one is later created with
            // Activator.CreateInstance, which cannot create an abstract type.
            foreach (Type type in plugin.GetTypes().Where(t => !t.IsAbstract && typeof(Effect).IsAssignableFrom(t)))
            {
                var attr = type.GetCustomAttribute<PluginSupportInfoAttribute>();
                // The attribute names a separate info type, which is created here only to read its
                // display name, version and author.
                var info = (IPluginSupportInfo)Activator.CreateInstance(attr.InfoType);
                Console.WriteLine("Эффект: " + info.DisplayName + ", версия " + info.Version + ", автор " + info.Author);

                var effect = (Effect)Activator.CreateInstance(type);
                // The original bytes are both the decode source and the baseline for the change
                // check printed at the end. Decoding from a MemoryStream rather than from the path
                // avoids the file lock a path-based Bitmap holds, so the Save further down can
                // overwrite the file.
                byte[] before = File.ReadAllBytes(file);
                Surface src, dst;
                System.Drawing.Imaging.ImageFormat format;
                using (var bmp = new Bitmap(new MemoryStream(before)))
                {
                    // Remembered so the output is saved in the same image format the input had.
                    format = bmp.RawFormat;
                    src = new Surface(bmp.Width, bmp.Height);
                    for (int y = 0; y < bmp.Height; y++)
                        for (int x = 0; x < bmp.Width; x++)
                            src[x, y] = bmp.GetPixel(x, y);
                }
                dst = new Surface(src.Width, src.Height);
                // One region covering the whole image, so Render with startIndex 0 and length
                // rois.Length (1) processes every pixel.
                Rectangle[] rois = { new Rectangle(0, 0, src.Width, src.Height) };

                // Starts as OK so that an effect without a dialog still has its output saved.
                DialogResult result = DialogResult.OK;
                if ((effect.Options.Flags & EffectFlags.Configurable) != 0)
                {
                    using (EffectConfigDialog dialog = effect.CreateConfigDialog())
                    {
                        // Предпросмотр с маркером диалога, затем сам диалог.
                        effect.Render(dialog.EffectToken, new RenderArgs(dst), new RenderArgs(src), rois, 0, rois.Length);
                        result = dialog.ShowDialog();
                    }
                }
                else
                {
                    effect.Render(null, new RenderArgs(dst), new RenderArgs(src), rois, 0, rois.Length);
                }

                if (result == DialogResult.OK)
                {
                    using (var bmp = new Bitmap(dst.Width, dst.Height))
                    {
                        for (int y = 0; y < dst.Height; y++)
                            for (int x = 0; x < dst.Width; x++)
                                bmp.SetPixel(x, y, dst[x, y]);
                        // Overwrites the input file with the rendered pixels, using the format
                        // captured when the input was decoded.
                        bmp.Save(file, format);
                    }
                }
                // Compares the file as it now stands with the bytes read before rendering, so a
                // cancelled dialog prints no change.
                Console.WriteLine("Диалог: " + result + ", файл изменён: " + (File.ReadAllBytes(file).SequenceEqual(before) ? "нет" : "да"));
            }
            return 0;
        }
    }
}
