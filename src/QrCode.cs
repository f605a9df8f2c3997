/*
 * Wraps the QRCoder library to turn a string into a QR code, exposed to COM under a ProgId, as raw
 * matrix data, a PNG file, Base64 text, BMP or PNG bytes, or block-character text. Each output
 * comes as a pair: the shorter method passes ECC_H to the longer one, which builds the matrix
 * through getQrCodeData_2 and renders it. Image outputs use 20 pixels per module in black on
 * white. The static pair runs during COM registration to add or remove a Control subkey and a
 * CodeBase value.
 */
using System;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using QRCoder;
using static QRCoder.QRCodeGenerator;
using static QRCoder.Base64QRCode;

namespace BLibQrCode
{
    [ComVisible(true)]
    [ProgId("BLibQrCode.QrCode")]
    public class QrCode
    {
        /// <summary>
        /// 復元可能なデータの割合 7%
        /// </summary>
        public ECCLevel ECC_L = ECCLevel.L;
        /// <summary>
        /// 復元可能なデータの割合 15%
        /// </summary>
        public ECCLevel ECC_M = ECCLevel.M;
        /// <summary>
        /// 復元可能なデータの割合 25%
        /// </summary>
        public ECCLevel ECC_Q = ECCLevel.Q;
        /// <summary>
        /// 復元可能なデータの割合 30%
        /// </summary>
        public ECCLevel ECC_H = ECCLevel.H;

        public QRCodeData getQrCodeData_1(string qrString)
        {
            return getQrCodeData_2(qrString, ECC_H);
        }
        public QRCodeData getQrCodeData_2(string qrString, ECCLevel qrEcc)
        {
            // A new generator is made per call, so calls share no generator state.
            return new QRCodeGenerator().CreateQrCode(qrString, qrEcc);
        }

        public void getQrPngFile_2(string qrString, string fileName)
        {
            getQrPngFile_3(qrString, fileName, ECC_H);
        }
        public void getQrPngFile_3(string qrString, string fileName, ECCLevel qrEcc)
        {
            // The final true draws the quiet zone, which is counted in the module matrix: a
            // version 1 code is 21 modules plus 4 on each side, 29 modules, giving 29 × 20 = 580
            // pixels square.
            using (Bitmap qrBitmap = new QRCoder.QRCode(getQrCodeData_2(qrString, qrEcc))
                .GetGraphic(20, "#000000", "#FFFFFF", true))
            {
                // The using block disposes the bitmap once it is saved.
                qrBitmap.Save(fileName, ImageFormat.Png);
            }
        }

        public string getQrbase64_1(string qrString)
        {
            return getQrBase64_2(qrString, ECC_H);
        }
        public string getQrBase64_2(string qrString, ECCLevel qrEcc)
        {
            return new QRCoder.Base64QRCode(getQrCodeData_2(qrString, qrEcc))
                .GetGraphic(20, Color.Black, Color.White, true, ImageType.Png);
        }

        public byte[] getQrBitmapByteArr_1(string qrString)
        {
            return getQrBitmapByteArr_2(qrString, ECC_H);
        }
        public byte[] getQrBitmapByteArr_2(string qrString, ECCLevel qrEcc)
        {
            return new QRCoder.BitmapByteQRCode(getQrCodeData_2(qrString, qrEcc))
                .GetGraphic(20, "#000000", "#FFFFFF");
        }

        public byte[] getQrPngByteArr_1(string qrString)
        {
            return getQrPngByteArr_2(qrString, ECC_H);
        }
        public byte[] getQrPngByteArr_2(string qrString, ECCLevel qrEcc)
        {
            // Colours are given as R, G, B byte triples here instead of hex strings.
            byte[] darkColorRgb = new byte[] { 0, 0, 0 };
            byte[] lightColorRgb = new byte[] { 255, 255, 255 };
            return new QRCoder.PngByteQRCode(getQrCodeData_2(qrString, qrEcc))
                .GetGraphic(20, darkColorRgb, lightColorRgb, true);

        }

        public string getQrAscii_1(string qrString)
        {
            return getQrAscii_2(qrString, ECC_H);
        }
        public string getQrAscii_2(string qrString, ECCLevel qrEcc)
        {
            // Each module prints as two characters so it looks roughly square in a monospaced
            // font, and rows are joined with a bare "\n".
            return new QRCoder.AsciiQRCode(getQrCodeData_2(qrString, qrEcc))
                .GetGraphic(1, "██", "  ", drawQuietZones: true, endOfLine: "\n");
        }

        [ComRegisterFunction]
        public static void RegisterClass(string key)
        {
            // Strip off HKCR\ so that we are left with just the path.
            StringBuilder sb = new StringBuilder(key);
            // Leaves a path relative to HKCR, which is then opened for writing.
            sb.Replace(@"HKEY_CLASSES_ROOT\", "");
            RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(sb.ToString(), true);

            // CreateSubKey also opens the key if it already exists.
            RegistryKey controlKey = regKey.CreateSubKey("Control");
            controlKey.Close();
            RegistryKey inprocServerKey = regKey.OpenSubKey("InprocServer32", true);
            // Records where the running assembly was loaded from.
            inprocServerKey.SetValue("CodeBase", Assembly.GetExecutingAssembly().CodeBase);
            inprocServerKey.Close();
            regKey.Close();
        }
        [ComUnregisterFunction]
        public static void UnregisterClass(string key)
        {
            // Strip off HKCR\ so that we are left with just the path.
            StringBuilder sb = new StringBuilder(key);
            sb.Replace(@"HKEY_CLASSES_ROOT\", "");
            RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(sb.ToString(), true);

            // Passing false means a missing subkey or value raises no exception, so unregistering
            // twice does not fail.
            regKey.DeleteSubKey("Control", false);
            RegistryKey inprocServerKey = regKey.OpenSubKey("InprocServer32", true);
            inprocServerKey.DeleteValue("CodeBase", false);
            inprocServerKey.Close();
            regKey.Close();
        }

    }

}
