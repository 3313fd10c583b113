/*
 * Draws a barcode as black and white vertical bars. Encode gets a module string from the symbology
 * object and paints each '1' module as a bar of equal width. It keeps the bitmap so that
 * SaveImage, called afterwards, can write it as BMP.
 */
using System.Drawing;
using System.Drawing.Imaging;
using BarcodeLib.Symbologies;

namespace BarcodeLib
{
    public class Barcode : BarcodeCommon
    {
        IBarcode oSimbologia = new Blank();
        Image oImagem;

        public Image Encode(TYPE iType, string sData, int iWidth, int iHeight)
        {
            RawData = sData;
            if (iType == TYPE.CODE128C) oSimbologia = new Code128(sData);
            else Error("EENCODE-1: Tipo de código de barras não suportado.");

            string sModulos = oSimbologia.Encoded_Value;
            // The division drops any remainder: 400 px over 150 modules gives 2 px each, and the
            // last 100 px stay white.
            int iModulo = iWidth / sModulos.Length;
            var oBmp = new Bitmap(iWidth, iHeight);
            using (var g = Graphics.FromImage(oBmp))
            {
                g.Clear(Color.White);
                for (int i = 0; i < sModulos.Length; i++)
                    if (sModulos[i] == '1') g.FillRectangle(Brushes.Black, i * iModulo, 0, iModulo, iHeight);
            }
            return oImagem = oBmp;
        }

        public void SaveImage(string sArquivo)
        {
            oImagem.Save(sArquivo, ImageFormat.Bmp);
        }
    }
}
