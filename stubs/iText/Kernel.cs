// Stand-in for iText.Kernel: the target file of a PDF, and colours.
using System;

namespace iText.Kernel.Pdf
{
    /// <summary>
    /// The stub's Dispose does nothing, while iText's PdfWriter closes the file it opened for this
    /// path.
    /// </summary>
    public class PdfWriter : IDisposable
    {
        public PdfWriter(string path) { Path = path; }

        internal string Path { get; }

        public void Dispose() { }
    }

    public class PdfDocument : IDisposable
    {
        public PdfDocument(PdfWriter writer) { Writer = writer; }

        internal PdfWriter Writer { get; }

        public void Dispose() { }
    }
}

namespace iText.Kernel.Colors
{
    public class DeviceRgb
    {
        public DeviceRgb(int red, int green, int blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        internal int Red { get; }
        internal int Green { get; }
        internal int Blue { get; }
    }
}

namespace iText.Layout.Properties
{
    public enum TextAlignment { LEFT, CENTER }
}
