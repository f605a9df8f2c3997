/*
 * Checks every QrCode output form by turning it back into text: images are decoded with ZXing and
 * compared with a fixed string, and the ASCII form is compared with rows built from the QRCoder
 * module matrix. Other tests compare error-correction levels by matrix or image size, and check
 * that a generated text too long for any QR version throws. The registry test works only on a
 * temporary CLSID key and deletes it afterwards.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using QRCoder;
using QRCoder.Exceptions;
using Xunit;
using ZXing;

namespace BLibQrCode.Tests
{
    public class QrCodeTests
    {
        /// <summary>
        /// Mixes Latin letters, Japanese and digits, so the comparisons depend on the encoding
        /// surviving the round trip.
        /// </summary>
        const string Text = "BLibQrCode テスト 123";
        readonly QrCode qr = new QrCode();

        static string Read(Bitmap bitmap)
        {
            // Disposes bitmaps that callers create inline; a failed decode gives null, so the
            // assertion fails rather than throwing.
            using (bitmap)
            {
                return new BarcodeReader().Decode(bitmap)?.Text;
            }
        }

        static string Read(byte[] image)
        {
            return Read(new Bitmap(new MemoryStream(image)));
        }

        /// <summary>
        /// Draws two characters per module, blocks for dark, in the same form the ASCII test
        /// expects from getQrAscii_1.
        /// </summary>
        static string[] Rows(QRCodeData data)
        {
            return data.ModuleMatrix
                .Select(row => string.Concat(row.Cast<bool>().Select(dark => dark ? "██" : "  ")))
                .ToArray();
        }

        [Fact]
        public void QrCodeData_DefaultsToLevelH_AndHigherLevelNeedsLargerMatrix()
        {
            Assert.Equal(Rows(qr.getQrCodeData_2(Text, qr.ECC_H)), Rows(qr.getQrCodeData_1(Text)));
            // More redundancy at level H needs a larger version, so more rows.
            Assert.True(qr.getQrCodeData_2(Text, qr.ECC_L).ModuleMatrix.Count
                < qr.getQrCodeData_2(Text, qr.ECC_H).ModuleMatrix.Count);
        }

        [Fact]
        public void PngFile_ReadsBack_AndLevelLMakesSmallerImage()
        {
            string file = Path.GetTempFileName();
            try
            {
                qr.getQrPngFile_2(Text, file);
                Assert.Equal(Text, Read(new Bitmap(file)));
                qr.getQrPngFile_3(Text, file, qr.ECC_L);
                int widthL = new Bitmap(file).Width;
                qr.getQrPngFile_3(Text, file, qr.ECC_H);
                Assert.True(widthL < new Bitmap(file).Width);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void Base64Png_ReadsBack()
        {
            Assert.Equal(Text, Read(Convert.FromBase64String(qr.getQrbase64_1(Text))));
        }

        [Fact]
        public void BitmapBytes_ReadBack()
        {
            Assert.Equal(Text, Read(qr.getQrBitmapByteArr_1(Text)));
        }

        [Fact]
        public void PngBytes_ReadBack()
        {
            Assert.Equal(Text, Read(qr.getQrPngByteArr_1(Text)));
        }

        [Fact]
        public void Ascii_MatchesModuleMatrix()
        {
            Assert.Equal(Rows(qr.getQrCodeData_1(Text)), qr.getQrAscii_1(Text).Split('\n'));
        }

        [Fact]
        public void RegisterAndUnregister_UpdateClassKey()
        {
            // A random GUID avoids existing keys; InprocServer32 is created first because CodeBase
            // is later read from it.
            string path = @"CLSID\{" + Guid.NewGuid() + "}";
            Registry.ClassesRoot.CreateSubKey(path + @"\InprocServer32").Close();
            try
            {
                QrCode.RegisterClass(@"HKEY_CLASSES_ROOT\" + path);
                Assert.NotNull(Registry.ClassesRoot.OpenSubKey(path + @"\Control"));
                Assert.Equal(typeof(QrCode).Assembly.CodeBase,
                    Registry.ClassesRoot.OpenSubKey(path + @"\InprocServer32").GetValue("CodeBase"));

                QrCode.UnregisterClass(@"HKEY_CLASSES_ROOT\" + path);
                Assert.Null(Registry.ClassesRoot.OpenSubKey(path + @"\Control"));
                // Calling GetValue directly requires InprocServer32 to remain after unregistering.
                Assert.Null(Registry.ClassesRoot.OpenSubKey(path + @"\InprocServer32").GetValue("CodeBase"));
            }
            finally
            {
                // Runs even when an assertion fails, so no temporary key is left behind.
                Registry.ClassesRoot.DeleteSubKeyTree(path);
            }
        }

        [Fact]
        public void TooLongText_Throws()
        {
            // Default level H cannot hold 3000 bytes.
            Assert.Throws<DataTooLongException>(() => qr.getQrCodeData_1(new string('a', 3000)));
        }
    }
}
