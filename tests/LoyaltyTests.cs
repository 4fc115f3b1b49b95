/*
 * Checks that ILoyaltyHelper.GenerateCode returns a PNG stream of a readable barcode. Gen takes
 * the PNG apart: it reads width and height from the header, inflates the single image-data chunk,
 * checks that each row starts with a zero filter byte and returns the raw 4-byte pixels. Decode
 * hands those pixels to ZXing's reader, so the tests check the decoded format and text rather than
 * exact bitmaps.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Linq;
using SylaFen.Abstractions;
using SylaFen.Models;
using Xunit;
using ZXing;

namespace Tests
{
    public class LoyaltyTests
    {
        static (int W, int H, byte[] Px) Gen(string data, int w, int h, bool rotate, CodeGenerationType type)
        {
            var s = App.Resolve<ILoyaltyHelper>().GenerateCode(data, w, h, rotate, type);
            // The stream must come back rewound to position 0.
            Assert.Equal(0, s.Position);
            var b = ((MemoryStream)s).ToArray();
            Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82 }, b[..16]);
            // Width and height are big-endian integers at offsets 16 and 20; each inflated row
            // holds 4 bytes per pixel plus a leading filter byte, so 200 pixels wide gives 801
            // bytes per row.
            int pw = BinaryPrimitives.ReadInt32BigEndian(b.AsSpan(16)), ph = BinaryPrimitives.ReadInt32BigEndian(b.AsSpan(20)), row = pw * 4 + 1;
            Assert.Equal(new byte[] { 8, 6 }, b[24..26]);
            Assert.Equal("IDAT", System.Text.Encoding.ASCII.GetString(b, 37, 4));
            var raw = new MemoryStream();
            // The image data is read as one chunk: its length is at offset 33 and its data starts
            // at offset 41.
            new ZLibStream(new MemoryStream(b, 41, BinaryPrimitives.ReadInt32BigEndian(b.AsSpan(33))), CompressionMode.Decompress).CopyTo(raw);
            var r = raw.ToArray();
            Assert.Equal(ph * row, r.Length);
            // Every filter byte must be zero, which lets the bytes after it be used as pixels
            // directly; for 200×200 the inflated data is 200 × 801 = 160200 bytes.
            Assert.All(Enumerable.Range(0, ph), y => Assert.Equal(0, r[y * row]));
            return (pw, ph, Enumerable.Range(0, ph).SelectMany(y => r.Skip(y * row + 1).Take(row - 1)).ToArray());
        }

        static Result Decode((int W, int H, byte[] Px) p) =>
            new BarcodeReaderGeneric { AutoRotate = true }.Decode(p.Px, p.W, p.H, RGBLuminanceSource.BitmapFormat.RGBA32);

        [Fact]
        public void GenerateCodeGivesPngOfQrCode()
        {
            var png = Gen("LOY-123456", 200, 200, false, CodeGenerationType.QrCode);
            var r = Decode(png);
            Assert.Equal((200, 200, BarcodeFormat.QR_CODE, "LOY-123456"), (png.W, png.H, r.BarcodeFormat, r.Text));
        }

        [Fact]
        public void TypesMapToZxingFormatsAndBadDataKeepsZxingsException()
        {
            // The table expects Ean13 and Pdf47 data to decode as CODE_128, and only UpcA to
            // decode as UPC_A.
            foreach (var (type, data, format) in new[] { (CodeGenerationType.Code128, "AB-12", BarcodeFormat.CODE_128),
                (CodeGenerationType.Ean13, "4006381333931", BarcodeFormat.CODE_128), (CodeGenerationType.Pdf47, "PDF47", BarcodeFormat.CODE_128),
                (CodeGenerationType.UpcA, "012345678905", BarcodeFormat.UPC_A) })
            {
                var r = Decode(Gen(data, 350, 120, false, type));
                Assert.Equal((format, data), (r.BarcodeFormat, r.Text));
            }

            // Eleven letters are not valid UPC-A data, and the ArgumentException must be thrown
            // from a ZXing type, so it reaches the caller unwrapped.
            var e = Assert.Throws<ArgumentException>(() => App.Resolve<ILoyaltyHelper>().GenerateCode("ABCDEFGHIJK", 400, 120, false, CodeGenerationType.UpcA));
            Assert.StartsWith("ZXing.", e.TargetSite.DeclaringType.FullName);
        }

        [Fact]
        public void RotateTurnsTheImageMinus90Degrees()
        {
            var flat = Gen("ROT-42", 300, 100, false, CodeGenerationType.Code128);
            var rot = Gen("ROT-42", 300, 100, true, CodeGenerationType.Code128);
            Assert.Equal((300, 100, 100, 300), (flat.W, flat.H, rot.W, rot.H));
            // Flat pixel (x, y) with x = i % 300 and y = i / 300 must equal the rotated pixel at
            // row 299 − x, column y of the 100-wide image. For example, the top-left pixel (0, 0)
            // moves to row 299, column 0, the bottom-left corner. Only the first byte of each
            // pixel is compared.
            Assert.True(Enumerable.Range(0, 30000).All(i => flat.Px[i * 4] == rot.Px[((299 - i % 300) * 100 + i / 300) * 4]));
            Assert.Equal((BarcodeFormat.CODE_128, "ROT-42"), (Decode(rot).BarcodeFormat, Decode(rot).Text));
        }
    }
}
