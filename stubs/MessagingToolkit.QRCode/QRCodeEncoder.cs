// Stand-in for the MessagingToolkit.QRCode library, which no registry serves: only the
// members Nfe30 calls. The QR work is handed to the QRCoder package.
using System.Drawing;
using QRCoder;

namespace MessagingToolkit.QRCode.Codec
{
    public class QRCodeEncoder
    {
        public Bitmap Encode(string content)
        {
            using (QRCodeGenerator gerador = new QRCodeGenerator())
            using (QRCodeData dados = gerador.CreateQrCode(content, QRCodeGenerator.ECCLevel.M))
            using (QRCoder.QRCode codigo = new QRCoder.QRCode(dados))
            {
                return codigo.GetGraphic(4);
            }
        }
    }
}

namespace MessagingToolkit.QRCode.Codec.Util
{
    // BarcodeLib.cs names this namespace; it needs one type to exist.
    internal static class QRCodeUtility
    {
    }
}
