/*
 * COM-facing entry point for fiscal document operations. Most methods clear the log and build a
 * fresh ServicoNFe. Its oGerarXml then builds the request XML from the arguments, and the matching
 * service call runs. The numeric result is the return value and the message text goes to Erro.
 * Some calls also put the generated XML name in Mensagem, so callers read these properties right
 * after the call. No service object is kept between calls. Two helpers write a Code 128 barcode
 * bitmap and a QR code image.
 */
using Microsoft.VisualBasic;
using System.IO;
using ClassLibrary;
using ICSharpCode.SharpZipLib.Zip;
using MessagingToolkit.QRCode.Codec;
using System.Drawing;

namespace Library
{
    /// <summary>
    /// AutoDual generates a dual COM interface, so both late- and early-bound COM clients can call
    /// these members.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class Nfe30
    {
        public Nfe30()
        {
            // The schema ID list is built in the constructor, before any method that validates
            // against schemas can run.
            SchemaXml.CriarListaIDXML();
            Empresa.GravarLogs("Inicio");
        }

        /// <summary>
        /// Despite its name, holds message text; the numeric code is each method's return value.
        /// </summary>
        public string Erro { get; set; }
        public string Mensagem { get; set; }
        public int Assinar(string pChave)
        {
            Empresa.LimparLogs();

            AssinaturaDigital oAssinatura = new AssinaturaDigital();
            // The certificate returned by SelecionaCertificado is set before Assinar, which signs
            // with it.
            oAssinatura.vCertificado = oAssinatura.oCertificadoDigital.SelecionaCertificado();

            oAssinatura.Assinar(pChave);

            Erro = oAssinatura.Mensagem;
            return oAssinatura.Erro;
        }
        public int Validar(string pArqXml)
        {
            Empresa.LimparLogs();

            ServicoNFe oServico = new ServicoNFe();
            oServico.vXmlNFeDadosMsg = pArqXml;
            oServico.Validar();
            Erro = oServico.Mensagem;
            return oServico.Erro;
        }
        public int Transmitir(string sArqXml, int iLote)
        {
            Empresa.LimparLogs();

            ServicoNFe oServico = new ServicoNFe();
            oServico.vXmlNFeDadosMsg = oServico.oGerarXml.Transmitir(sArqXml, iLote);
            oServico.Transmitir();
            // Mensagem receives the name of the XML built for this lot, not a message.
            Mensagem = oServico.oGerarXml.NomeXml;
            Erro = oServico.Mensagem;
            return oServico.Erro;
        }
        public int Consultar(string pChave)
        {
            // Unlike the other service calls, the log is not cleared here, so its entries follow
            // those of the previous call.
            ServicoNFe oServico = new ServicoNFe();
            oServico.vXmlNFeDadosMsg = oServico.oGerarXml.Consultar(pChave);

            oServico.Consultar();
            Erro = oServico.Mensagem;
            return oServico.Erro;
        }
        public int Manifestar(string sLote, string sNfe, string cEvento, string sEvento, string sJustificativa)
        {
            Empresa.LimparLogs();

            ServicoNFe oServico = new ServicoNFe();
            // Numbered log markers show which step was last reached if building or sending the
            // event fails.
            Empresa.GravarLogs("1");
            oServico.vXmlNFeDadosMsg = oServico.oGerarXml.Manifestar(sLote, sNfe, cEvento, sEvento, sJustificativa);
            Empresa.GravarLogs("2");
            oServico.Manifestar();
            Empresa.GravarLogs("3");
            Erro = oServico.Mensagem;
            return oServico.Erro;
        }
        public int Corrigir(string sLote, string sNfe, string sJustificativa)
        {
            Empresa.LimparLogs();

            ServicoNFe oServico = new ServicoNFe();
            oServico.vXmlNFeDadosMsg = oServico.oGerarXml.Corrigir(sLote, sNfe, sJustificativa);
            oServico.Corrigir();
            Erro = oServico.Mensagem;
            return oServico.Erro;
        }
        public int Cancelar(string sLote, string sNfe, string sProtocolo, string sJustificativa)
        {
            Empresa.LimparLogs();

            ServicoNFe oServico = new ServicoNFe();
            oServico.vXmlNFeDadosMsg = oServico.oGerarXml.Cancelar(sLote, sNfe, sProtocolo, sJustificativa);
            oServico.Cancelar();
            Erro = oServico.Mensagem;
            return oServico.Erro;
        }
        public int Inutilizar(string sChave, string sJustificativa)
        {
            Empresa.LimparLogs();

            ServicoNFe oServico = new ServicoNFe();
            oServico.vXmlNFeDadosMsg = oServico.oGerarXml.Inutilizar(sChave, sJustificativa);
            oServico.Inutilizar();
            Erro = oServico.Mensagem;
            return oServico.Erro;
        }
        public int Emitentes(int iConsulta, string sNSU, string sLote)
        {
            Empresa.LimparLogs();

            ServicoNFe oServico = new ServicoNFe();
            oServico.vXmlNFeDadosMsg = oServico.oGerarXml.ConsultEmit(iConsulta, sNSU, sLote);
            oServico.ConsultEmit();
            Mensagem = oServico.oGerarXml.NomeXml;
            Erro = oServico.Mensagem;
            return oServico.Erro;
        }
        public int DownLoadNfe(string sChave)
        {
            Empresa.LimparLogs();

            ServicoNFe oServico = new ServicoNFe();
            oServico.vXmlNFeDadosMsg = oServico.oGerarXml.DownLoadNfe(sChave);
            oServico.DownLoadNfe();
            Mensagem = oServico.oGerarXml.NomeXml;
            Erro = oServico.Mensagem;
            return oServico.Erro;
        }
        public int Disponibilidade()
        {
            Empresa.LimparLogs();

            ServicoNFe oServico = new ServicoNFe();
            oServico.vXmlNFeDadosMsg = oServico.oGerarXml.StatusServico();
            oServico.StatusServico();
            Mensagem = oServico.oGerarXml.NomeXml;
            Erro = oServico.Mensagem;
            return oServico.Erro;
        }

        public int BarCode128(string sCodigo, int iWidth, int iHeight)
        {
            BarcodeLib.Barcode Bar = new BarcodeLib.Barcode();
            // Code 128 subset C encodes digits in pairs. The image is saved as
            // PastaEmpresa\<code>.bmp, and the method returns 0 whenever it gets past the save.
            Bar.Encode(BarcodeLib.TYPE.CODE128C, sCodigo, iWidth, iHeight);
            Bar.SaveImage(Empresa.PastaEmpresa + "\\" + sCodigo  + ".bmp");
            return 0;
        }

        public int QrCode(string sArq, string sDat)
        {
            // An older file is removed first so the existence check below reflects only this save.
            if(File.Exists(sArq))
            {
                File.Delete(sArq);
            }
            QRCodeEncoder qrCodeEncoder = new QRCodeEncoder();
            using (Bitmap bmp = qrCodeEncoder.Encode(sDat))
            {
                bmp.Save(sArq);
            }
            // 0 means the image file now exists, 1 that it does not.
            if(File.Exists(sArq))
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
    }
}
