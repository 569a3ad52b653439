/*
 * Calls the barcode functions through IZenvevioUfl and checks the image files they return: the
 * folder they land in, their pixel size, and the text ZXing decodes back from them. It also checks
 * which old files the cleanup variants delete.
 */
using System;
using System.Drawing;
using System.IO;
using CRUFL_Zenvevio;
using Xunit;
using ZXing;

namespace Tests
{
    public class CRUFLZenvevioTests
    {
        private static readonly string PastaTemp = Path.Combine(Path.GetTempPath(), "Zenvevio");
        private readonly IZenvevioUfl ufl = new ZenvevioUfl();

        private static string Le(string arquivo)
        {
            // Disposing the Bitmap releases the file, and the null-conditional operator turns an
            // undecodable image into null.
            using (Bitmap imagem = new Bitmap(arquivo))
                return new BarcodeReader().Decode(imagem)?.Text;
        }

        private static Size Tamanho(string arquivo)
        {
            using (Bitmap imagem = new Bitmap(arquivo))
                return imagem.Size;
        }

        [Fact]
        public void GerarQrCode_JpegNaPastaZenvevio()
        {
            // The padding spaces are dropped, so the decoded text is "hello QR", and the default
            // size is 250 by 250 pixels.
            string arquivo = ufl.GerarQrCode("  hello QR  ");
            Assert.Equal(PastaTemp, Path.GetDirectoryName(arquivo));
            Assert.Equal(new Size(250, 250), Tamanho(arquivo));
            Assert.Equal("hello QR", Le(arquivo));

            Assert.Equal(new Size(320, 320), Tamanho(ufl.GerarQrCodeFormatoELimparTemp("tamanho", false, 320, 320)));
        }

        [Fact]
        public void GerarDataMatrixFormato_VoltaAoValor()
        {
            Assert.Equal("DM 12345", Le(ufl.GerarDataMatrixFormatoELimparTemp("DM 12345", false, 200, 200)));
        }

        [Fact]
        public void GerarBarCodeGenerico_PeloNomeExatoDoFormato()
        {
            Assert.Equal("ABC-123", Le(ufl.GerarBarCodeGenerico("CODE_128", "ABC-123", false, 300, 100)));
            // An empty string means failure. The format name must match exactly, so lowercase
            // "qr_code" fails just like an unknown name, and a null value fails too.
            Assert.Equal("", ufl.GerarBarCodeGenerico("NAO_EXISTE", "x", false, 100, 100));
            Assert.Equal("", ufl.GerarBarCodeGenerico("qr_code", "x", false, 100, 100));
            Assert.Equal("", ufl.GerarBarCodeGenerico("QR_CODE", null, false, 100, 100));
        }

        [Fact]
        public void DeleteTemp_ApagaSoOsArquivosComMaisDe30Minutos()
        {
            Directory.CreateDirectory(PastaTemp);
            string velho = Path.Combine(PastaTemp, "barcode1.jpeg");
            File.WriteAllText(velho, "");
            // Both timestamps are set 31 minutes back, which puts the file past the 30-minute
            // limit named in the test.
            File.SetCreationTime(velho, DateTime.Now.AddMinutes(-31));
            File.SetLastWriteTime(velho, DateTime.Now.AddMinutes(-31));

            // With false the old file must survive. With true it must be deleted, while the file
            // generated just before stays.
            string novo = ufl.GerarQrCodeELimparTemp("x", false);
            Assert.True(File.Exists(velho));

            ufl.GerarQrCodeELimparTemp("x", true);
            Assert.False(File.Exists(velho));
            Assert.True(File.Exists(novo));
        }
    }
}
