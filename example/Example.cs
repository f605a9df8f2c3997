/*
 * Prints the first argument's QR code as console text, then saves it as a PNG file.
 */
using System;

namespace BLibQrCode.Example
{
    class Example
    {
        // 使い方: Example.exe <テキスト> <PNGファイル名>
        static void Main(string[] args)
        {
            QrCode qr = new QrCode();
            Console.WriteLine(qr.getQrAscii_1(args[0]));
            qr.getQrPngFile_2(args[0], args[1]);
        }
    }
}
