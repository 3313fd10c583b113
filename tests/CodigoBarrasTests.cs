/*
 * Checks the image outputs of Nfe30: a Code 128 bitmap written to the company folder and a QR code
 * PNG. Both are read back with Abrir and tested by sampling single pixels, with brightness below
 * 0.5 counted as dark.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using ClassLibrary;
using Xunit;

namespace Library.Tests
{
    public class CodigoBarrasTests
    {
        public CodigoBarrasTests()
        {
            Ambiente.Preparar();
        }

        static Bitmap Abrir(string pArquivo)
        {
            using (FileStream oArquivo = File.OpenRead(pArquivo))
            {
                return new Bitmap(oArquivo);
            }
        }

        [Fact]
        public void BarCode128DesenhaStartCParesChecksumEStop()
        {
            Nfe30 oNfe = new Nfe30();

            Assert.Equal(0, oNfe.BarCode128("1234", 114, 40));

            // Start C (105), 12, 34, checksum (105 + 1*12 + 2*34) mod 103 = 82, stop: 57 módulos de 2 px.
            string sEsperado = "11010011100" + "10110011100" + "10001011000" + "10010011110" + "1100011101011";
            Bitmap oImagem = Abrir(Empresa.PastaEmpresa + "\\1234.bmp");
            Assert.Equal(new Size(114, 40), oImagem.Size);
            StringBuilder sLido = new StringBuilder();
            // Taking every second pixel on the middle row gives one character per 2 px module. 114
            // px / 2 = 57 modules, which matches the 11+11+11+11+13 bits of the expected pattern.
            for (int x = 0; x < 114; x += 2)
            {
                sLido.Append(oImagem.GetPixel(x, 20).GetBrightness() < 0.5 ? '1' : '0');
            }
            Assert.Equal(sEsperado, sLido.ToString());
            // Start C only encodes digit pairs, so the letter in 12a4 must make BarCode128 throw.
            // Assert.Throws requires exactly System.Exception here, not a derived type.
            Assert.Throws<Exception>(() => oNfe.BarCode128("12a4", 114, 40));
        }

        [Fact]
        public void QrCodeGravaImagemComPadraoDeLocalizacao()
        {
            Nfe30 oNfe = new Nfe30();

            Assert.Equal(0, oNfe.QrCode("qr.png", "chNFe=35261212345678000195650010000000011000000019"));

            // Zona de silêncio de 4 módulos de 4 px: o padrão do canto começa em 16 px, com anel
            // escuro, anel claro e centro escuro.
            Bitmap oImagem = Abrir("qr.png");
            Assert.Equal(oImagem.Width, oImagem.Height);
            // With 4 px modules, pixel 17 falls in the dark outer ring (16 to 19). Pixel 21 falls
            // in the light ring (20 to 23), and pixel 30 in the three-module dark centre (24 to
            // 35).
            Assert.True(oImagem.GetPixel(17, 17).GetBrightness() < 0.5);
            Assert.True(oImagem.GetPixel(21, 21).GetBrightness() > 0.5);
            Assert.True(oImagem.GetPixel(30, 30).GetBrightness() < 0.5);
        }
    }
}
