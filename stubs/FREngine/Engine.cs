// Stand-in for the ABBYY FineReader Engine COM interop (namespace FREngine): the loader, the engine
// and its image documents, the members DbCapOCRServer (007) calls. Images are really opened (TIFF
// pages, JPEG, PNG, BMP, and PDFs whose pages are JPEG images), split into pages, turned, resized and
// written with System.Drawing; Mono's System.Drawing has no G4 encoder, so a "G4" TIFF is a plain
// black-and-white TIFF. Recognition returns an empty layout of the page's size. Windows "\" path
// separators are accepted.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace FREngine
{
    /// <summary>
    /// OutprocLoaderClass hands out an engine. The engine opens image files into Bitmaps, and
    /// ImageDocument, BlackWhiteImage and ColorImage wrap one such Bitmap for resizing, inspection
    /// and writing.
    /// </summary>
    public interface IEngineLoader
    {
        IEngine GetEngineObjectEx(string projectId, string dataFolder, string tempFolder, bool isSharedCpuCoresMode, string licensePath, string licensePassword);
        void ExplicitlyUnload();
    }

    public class OutprocLoaderClass : IEngineLoader
    {
        public IEngine GetEngineObjectEx(string projectId, string dataFolder, string tempFolder, bool isSharedCpuCoresMode, string licensePath, string licensePassword)
        {
            return new Engine();
        }
        /// <summary>
        /// This does nothing here; the real call unloads the engine.
        /// </summary>
        public void ExplicitlyUnload() { }
    }

    public interface IEngine
    {
        License CurrentLicense { get; }
        string Version { get; }
        PredefinedLanguages PredefinedLanguages { get; }
        Layout CreateLayout();
        DocumentInfo CreateDocumentInfo();
        DocumentProcessingParams CreateDocumentProcessingParams();
        PrepareImageMode CreatePrepareImageMode();
        ImageModification CreateImageModification();
        CharParams CreateCharParams();
        LanguageDatabase CreateLanguageDatabase();
        StringsCollection PrepareImageFile(string file, string folder, PrepareImageMode mode, int pageIndex, IImagePasswordCallback password, DocumentInfo info);
        ImageDocument LoadImageDoc(string file);
        ImageDocument OpenImageFile(string file, PrepareImageMode mode, IImagePasswordCallback password, DocumentInfo info);
        void ProcessPage(ImageDocument image, DocumentProcessingParams parameters, Layout layout, DocumentInfo info);
        void StartLogging(string file, bool append);
    }

    class Engine : IEngine
    {
        string logFile;

        public License CurrentLicense { get { return new License(); } }
        public string Version { get { return "FREngine stand-in"; } }
        public PredefinedLanguages PredefinedLanguages { get { return new PredefinedLanguages(); } }
        public Layout CreateLayout() { return new Layout(); }
        public DocumentInfo CreateDocumentInfo() { return new DocumentInfo(); }
        public DocumentProcessingParams CreateDocumentProcessingParams() { return new DocumentProcessingParams(); }
        public PrepareImageMode CreatePrepareImageMode() { return new PrepareImageMode(); }
        public ImageModification CreateImageModification() { return new ImageModification(); }
        public CharParams CreateCharParams() { return new CharParams(); }
        public LanguageDatabase CreateLanguageDatabase() { return new LanguageDatabase(); }

        internal static string Local(string path)
        {
            return Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;
        }

        // Every page of the file (pageIndex -1) or one page, prepared and saved as PNG in folder.
        public StringsCollection PrepareImageFile(string file, string folder, PrepareImageMode mode, int pageIndex, IImagePasswordCallback password, DocumentInfo info)
        {
            List<Bitmap> pages = OpenPages(Local(file), password);
            if (pageIndex >= pages.Count) throw new ArgumentException("No page " + pageIndex + " in " + file);
            var result = new StringsCollection();
            for (int i = 0; i < pages.Count; i++)
            {
                if (pageIndex < 0 || i == pageIndex)
                {
                    string name = Path.Combine(Local(folder), Path.GetFileNameWithoutExtension(Local(file)) + ".page" + (i + 1) + ".png");
                    using (Bitmap page = Prepare(pages[i], mode)) page.Save(name, ImageFormat.Png);
                    result.items.Add(name);
                }
                else pages[i].Dispose();
            }
            return result;
        }

        public ImageDocument LoadImageDoc(string file)
        {
            return new ImageDocument(OpenPages(Local(file), null)[0]);
        }

        public ImageDocument OpenImageFile(string file, PrepareImageMode mode, IImagePasswordCallback password, DocumentInfo info)
        {
            return new ImageDocument(Prepare(OpenPages(Local(file), password)[0], mode));
        }

        public void ProcessPage(ImageDocument image, DocumentProcessingParams parameters, Layout layout, DocumentInfo info)
        {
            layout.Width = image.Bitmap.Width;
            layout.Height = image.Bitmap.Height;
            layout.TextAsString = "";
            layout.Blocks.Clear();
            if (logFile != null) File.AppendAllText(logFile, DateTime.Now + " page " + layout.Width + "x" + layout.Height + ", nothing recognised\n");
        }

        public void StartLogging(string file, bool append)
        {
            logFile = Local(file);
            if (!append) File.WriteAllText(logFile, "");
        }

        static List<Bitmap> OpenPages(string file, IImagePasswordCallback password)
        {
            var pages = new List<Bitmap>();
            byte[] data = File.ReadAllBytes(file);
            string text = Encoding.GetEncoding("ISO-8859-1").GetString(data);
            if (text.StartsWith("%PDF"))
            {
                if (text.Contains("/Encrypt"))
                {
                    bool valid = false;
                    // The callback is asked for a password, but the answer is not used, so an
                    // encrypted PDF always fails, whereas the real engine opens the file with the
                    // password it is given.
                    if (password != null) password.GetPassword(false, ref valid);
                    throw new IOException("Cannot open password protected PDF " + file);
                }
                // Each JPEG (DCTDecode) image stream is taken as one page.
                for (int at = text.IndexOf("/DCTDecode"); at >= 0; at = text.IndexOf("/DCTDecode", at + 1))
                {
                    int start = text.IndexOf("stream", at) + 6;
                    if (text[start] == '\r') start++;
                    if (text[start] == '\n') start++;
                    int end = text.IndexOf("endstream", start);
                    using (var image = Image.FromStream(new MemoryStream(data, start, end - start)))
                        pages.Add(new Bitmap(image));
                }
                if (pages.Count == 0) throw new IOException("No page images in PDF " + file);
                return pages;
            }
            using (var image = Image.FromStream(new MemoryStream(data)))
            {
                int count = image.FrameDimensionsList.Contains(FrameDimension.Page.Guid) ? image.GetFrameCount(FrameDimension.Page) : 1;
                for (int i = 0; i < count; i++)
                {
                    if (count > 1) image.SelectActiveFrame(FrameDimension.Page, i);
                    var page = new Bitmap(image);
                    ImageDocument.SetResolution(page, image.HorizontalResolution, image.VerticalResolution);
                    pages.Add(page);
                }
            }
            return pages;
        }

        static Bitmap Prepare(Bitmap page, PrepareImageMode mode)
        {
            switch (mode.Rotation)
            {
                case RotationTypeEnum.RT_Clockwise: page.RotateFlip(RotateFlipType.Rotate90FlipNone); break;
                case RotationTypeEnum.RT_Upsidedown: page.RotateFlip(RotateFlipType.Rotate180FlipNone); break;
                case RotationTypeEnum.RT_CounterClockwise: page.RotateFlip(RotateFlipType.Rotate270FlipNone); break;
            }
            if (mode.OverwriteResolution) ImageDocument.SetResolution(page, mode.XResolutionToOverwrite, mode.YResolutionToOverwrite);
            return mode.DiscardColorImage ? ImageDocument.BlackAndWhite(page) : page;
        }
    }

    public class ImageDocument
    {
        internal Bitmap Bitmap;
        internal ImageDocument(Bitmap bitmap) { Bitmap = bitmap; }

        public BlackWhiteImage BlackWhiteImage { get { return new BlackWhiteImage(this); } }
        public ColorImage ColorImage { get { return new ColorImage(this); } }

        /// <summary>
        /// Only StretchRatio is read here, while the real engine applies the other settings of the
        /// modification too.
        /// </summary>
        public void Modify(ImageModification modification)
        {
            var resized = new Bitmap(Bitmap, Math.Max(1, (int)Math.Round(Bitmap.Width * modification.StretchRatio)), Math.Max(1, (int)Math.Round(Bitmap.Height * modification.StretchRatio)));
            SetResolution(resized, Bitmap.HorizontalResolution, Bitmap.VerticalResolution);
            Bitmap.Dispose();
            Bitmap = resized;
        }

        public void ChangeResolution(int resolution) { SetResolution(Bitmap, resolution, resolution); }

        // A file may give no resolution (0), which GDI+ does not take.
        internal static void SetResolution(Bitmap bitmap, float x, float y)
        {
            if (x > 0 && y > 0) bitmap.SetResolution(x, y);
        }

        internal static int[] Pixels(Bitmap bitmap)
        {
            using (var argb = bitmap.Clone(new Rectangle(0, 0, bitmap.Width, bitmap.Height), PixelFormat.Format32bppArgb))
            {
                BitmapData bits = argb.LockBits(new Rectangle(0, 0, argb.Width, argb.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                var pixels = new int[argb.Width * argb.Height];
                Marshal.Copy(bits.Scan0, pixels, 0, pixels.Length);
                argb.UnlockBits(bits);
                return pixels;
            }
        }

        // Every pixel black or white by a mid-grey threshold.
        internal static Bitmap BlackAndWhite(Bitmap page)
        {
            int[] pixels = Pixels(page);
            for (int i = 0; i < pixels.Length; i++)
            {
                Color c = Color.FromArgb(pixels[i]);
                pixels[i] = (c.R * 299 + c.G * 587 + c.B * 114) / 1000 < 128 ? unchecked((int)0xFF000000) : -1;
            }
            var bw = new Bitmap(page.Width, page.Height, PixelFormat.Format32bppArgb);
            BitmapData bits = bw.LockBits(new Rectangle(0, 0, bw.Width, bw.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            Marshal.Copy(pixels, 0, bits.Scan0, pixels.Length);
            bw.UnlockBits(bits);
            SetResolution(bw, page.HorizontalResolution, page.VerticalResolution);
            page.Dispose();
            return bw;
        }
    }

    public class BlackWhiteImage
    {
        protected readonly ImageDocument document;
        internal BlackWhiteImage(ImageDocument document) { this.document = document; }

        public int Width { get { return document.Bitmap.Width; } }
        public int Height { get { return document.Bitmap.Height; } }
        public int XResolution { get { return (int)Math.Round(document.Bitmap.HorizontalResolution); } }
        public int YResolution { get { return (int)Math.Round(document.Bitmap.VerticalResolution); } }

        public ImageColorTypeEnum ImageColorType
        {
            get
            {
                bool gray = true;
                foreach (int p in ImageDocument.Pixels(document.Bitmap))
                {
                    Color c = Color.FromArgb(p);
                    if (c.R != c.G || c.G != c.B) return ImageColorTypeEnum.ICT_Color;
                    if (c.R != 0 && c.R != 255) gray = false;
                }
                return gray ? ImageColorTypeEnum.ICT_BlackAndWhite : ImageColorTypeEnum.ICT_Gray;
            }
        }
    }

    public class ColorImage : BlackWhiteImage
    {
        internal ColorImage(ImageDocument document) : base(document) { }

        /// <summary>
        /// compressionParams and password are ignored, and every format other than JPEG is written
        /// as a black-and-white TIFF, whereas the real call writes the requested format.
        /// </summary>
        public void WriteToFile(string file, ImageFileFormatEnum format, object compressionParams, object password)
        {
            file = Engine.Local(file);
            if (format == ImageFileFormatEnum.IFF_JPEG)
            {
                document.Bitmap.Save(file, ImageFormat.Jpeg);
                return;
            }
            using (Bitmap bw = ImageDocument.BlackAndWhite(document.Bitmap.Clone(new Rectangle(0, 0, Width, Height), PixelFormat.Format32bppArgb)))
                bw.Save(file, ImageFormat.Tiff);
        }
    }
}
