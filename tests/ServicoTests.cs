/*
 * Runs the web-service calls of Nfe30 end to end against the local SEFAZ process that Ambiente
 * starts, then reads back the files the library writes into the send, return, authorized, denied
 * and error folders. Autorizar signs and transmits a fresh sample note; each test passes its own
 * number (201 to 206), so keys and file names never collide between tests. After each call, Erro
 * holds the status text and Mensagem the name of the file written to the return folder, so
 * assertions read them right after the call they belong to.
 */
using System.IO;
using System.Text;
using System.Xml;
using ClassLibrary;
using Xunit;

namespace Library.Tests
{
    /// <summary>
    /// Os nove serviços, pela Nfe30, contra a SEFAZ substituta.
    /// </summary>
    public class ServicoTests
    {
        const string Destinatario = "98765432000198";
        /// <summary>
        /// xUnit creates a new class instance per test, so each test gets a new Nfe30, and calls
        /// within a test share it.
        /// </summary>
        Nfe30 oNfe = new Nfe30();

        public ServicoTests()
        {
            Ambiente.Preparar();
        }

        string Autorizar(int pNumero, string pDestinatario)
        {
            string sChave = Ambiente.NovaNFe(pNumero, pDestinatario);
            Assert.Equal(0, oNfe.Assinar(sChave));
            // The lot number is the note number; the return file name ends with it padded to 15
            // digits, as the next test asserts.
            Assert.Equal(0, oNfe.Transmitir(Empresa.PastaEnvio + "\\" + sChave + ExtXml.Ass, pNumero));
            return sChave;
        }

        /// <summary>
        /// O arquivo que o código grava para o pedido PastaEnvio\{pNome}{pFinalPedido}: o nome
        /// composto por ExtrairNomeArquivo, na pasta dada, com o final pFinal.
        /// </summary>
        static string Arquivo(string pPasta, string pNome, string pFinalPedido, string pFinal)
        {
            // Example: Arquivo(PastaRetorno, key, PedSit, RetSit) gives PastaRetorno\ followed by
            // ExtrairNomeArquivo(PastaEnvio\key+PedSit, PedSit) and then RetSit.
            return pPasta + "\\" + new Auxiliar().ExtrairNomeArquivo(Empresa.PastaEnvio + "\\" + pNome + pFinalPedido, pFinalPedido) + pFinal;
        }

        static XmlDocument Ler(string pArquivo)
        {
            XmlDocument oDoc = new XmlDocument();
            oDoc.Load(pArquivo);
            return oDoc;
        }

        static string Texto(string pArquivo, string pTag, int pIndice = 0)
        {
            // Returns the text of the pIndice-th element with that tag, in document order. If
            // there are fewer matches, the indexer yields null and the call throws.
            return Ler(pArquivo).GetElementsByTagName(pTag)[pIndice].InnerText;
        }

        [Fact]
        public void DisponibilidadeGravaStatus107()
        {
            Assert.Equal(0, oNfe.Disponibilidade());

            Assert.Equal("107 - Servico em Operacao", oNfe.Erro);
            Assert.EndsWith(ExtXmlRet.Sta, oNfe.Mensagem);
            // Mensagem is only a file name, so the return folder is prefixed before the file is
            // read.
            Assert.Equal("107", Texto(Empresa.PastaRetorno + "\\" + oNfe.Mensagem, "cStat"));
        }

        [Fact]
        public void TransmitirAutorizaUmaNFeEDenegaOutra()
        {
            string sAutorizada = Autorizar(201, Destinatario);
            Assert.Equal("104 - Lote processado", oNfe.Erro);
            Assert.EndsWith("000000000000201" + ExtXmlRet.RetLot, oNfe.Mensagem);
            Assert.Equal(sAutorizada, Texto(Empresa.PastaRetorno + "\\" + oNfe.Mensagem, "chNFe"));
            // Ambiente started the SEFAZ with CNPJDenegado as an argument, so this note is denied.
            // Its processed file must land in PastaDenegadas with cStat 302 and never in
            // PastaAutorizadas.
            string sDenegada = Autorizar(202, Ambiente.CNPJDenegado);

            XmlDocument oProc = Ler(Empresa.PastaAutorizadas + "\\" + sAutorizada + ExtXmlRet.ProcNFe);
            Assert.Equal("100", oProc.GetElementsByTagName("cStat")[0].InnerText);
            // The processed note must carry exactly one Signature.
            Assert.Equal(1, oProc.GetElementsByTagName("Signature").Count);
            Assert.Equal("302", Texto(Empresa.PastaDenegadas + "\\" + sDenegada + ExtXmlRet.ProcNFe, "cStat"));
            Assert.False(File.Exists(Empresa.PastaAutorizadas + "\\" + sDenegada + ExtXmlRet.ProcNFe));
        }

        [Fact]
        public void ConsultarAntesEDepoisDoCancelamento()
        {
            string sChave = Autorizar(203, Destinatario);
            string sProtocolo = Texto(Empresa.PastaAutorizadas + "\\" + sChave + ExtXmlRet.ProcNFe, "nProt");

            Assert.Equal(0, oNfe.Consultar(sChave));
            Assert.StartsWith("100 - ", oNfe.Erro);
            // The consultation result is located from the request name key+PedSit, and its nProt
            // must equal the protocol stored in the authorized file.
            Assert.Equal(sProtocolo, Texto(Arquivo(Empresa.PastaRetorno, sChave, ExtXml.PedSit, ExtXmlRet.RetSit), "nProt"));

            // The ampersand and accents in the justification let the next lines check that the
            // request XML, read as UTF-8, holds & escaped as &amp;.
            Assert.Equal(0, oNfe.Cancelar("000000000000203", sChave, sProtocolo, "Emissão em duplicidade & pedido refeito"));
            // Index 1 skips the first cStat in the file and checks the second one, which must be
            // 135.
            Assert.Equal("135", Texto(Empresa.PastaEnvio + "\\" + sChave + ExtXmlRet.RetCan, "cStat", 1));
            Assert.Contains("<xJust>Emissão em duplicidade &amp; pedido refeito</xJust>", File.ReadAllText(Empresa.PastaEnvio + "\\" + sChave + ExtXml.PedCan, Encoding.UTF8));

            // The same consultation made after the cancellation must now report status 101.
            Assert.Equal(0, oNfe.Consultar(sChave));
            Assert.StartsWith("101 - ", oNfe.Erro);
        }

        [Fact]
        public void CorrigirEManifestarGravamCadaEvento()
        {
            string sChave = Autorizar(204, Destinatario);

            // The correction text carries <, > and &. Reading xCorrecao back through XmlDocument
            // must give the original text, which only holds if the library escaped those
            // characters.
            Assert.Equal(0, oNfe.Corrigir("000000000000204", sChave, "Corrige o endereço <rua> & número do destinatário"));
            Assert.Equal(0, oNfe.Manifestar("000000000000204", sChave, "210200", "Confirmacao da Operacao", ""));

            // Both event files use the key plus "04" as their stem; only their suffixes tell the
            // correction and manifestation results apart.
            Assert.Equal("135", Texto(Empresa.PastaEnvio + "\\" + sChave + "04" + ExtXmlRet.RetCar, "cStat", 1));
            Assert.Equal("135", Texto(Empresa.PastaEnvio + "\\" + sChave + "04" + ExtXmlRet.RetMan, "cStat", 1));
            Assert.Equal("110110", Texto(Empresa.PastaEnvio + "\\" + sChave + "04" + ExtXml.PedCar, "tpEvento"));
            Assert.Equal("210200", Texto(Empresa.PastaEnvio + "\\" + sChave + "04" + ExtXml.PedMan, "tpEvento"));
            Assert.Equal("Corrige o endereço <rua> & número do destinatário", Texto(Empresa.PastaEnvio + "\\" + sChave + "04" + ExtXml.PedCar, "xCorrecao"));
        }

        [Fact]
        public void InutilizarGravaProcInutNFe()
        {
            // This composed string contains the company CNPJ and serves as the stem of the request
            // and result file names.
            string sChave = "3526" + Ambiente.CNPJ + "55001000000900000000910";

            Assert.Equal(0, oNfe.Inutilizar(sChave, "Numeracao pulada por falha no sistema & rede"));

            Assert.StartsWith("102 - ", oNfe.Erro);
            Assert.Equal("102", Texto(Empresa.PastaEnvio + "\\" + sChave + ExtXmlRet.RetInu, "cStat"));
            Assert.Equal("Numeracao pulada por falha no sistema & rede", Texto(Empresa.PastaEnvio + "\\" + sChave + ExtXml.PedInu, "xJust"));
        }

        [Fact]
        public void EmitentesEDownLoadTrazemANFeDaEmpresa()
        {
            // The note is addressed to the company's own CNPJ so that the Emitentes and
            // DownLoadNfe queries made for it find it.
            string sChave = Autorizar(205, Ambiente.CNPJ);

            Assert.Equal(0, oNfe.Emitentes(0, "0", "000000000000205"));
            // The returned name must match the one derived from the request name
            // 000000000000205+PedEmt.
            Assert.Equal(Arquivo(Empresa.PastaRetorno, "000000000000205", ExtXml.PedEmt, ExtXmlRet.Emt), Empresa.PastaRetorno + "\\" + oNfe.Mensagem);
            Assert.Contains(sChave, File.ReadAllText(Empresa.PastaRetorno + "\\" + oNfe.Mensagem));

            Assert.Equal(0, oNfe.DownLoadNfe(sChave));
            Assert.Equal(Arquivo(Empresa.PastaRetorno, sChave, ExtXml.PedDwn, ExtXmlRet.Dwn), Empresa.PastaRetorno + "\\" + oNfe.Mensagem);
            XmlDocument oDownload = Ler(Empresa.PastaRetorno + "\\" + oNfe.Mensagem);
            // The second cStat must be 140, and the downloaded infNFe must carry Id NFe followed
            // by the key.
            Assert.Equal("140", oDownload.GetElementsByTagName("cStat")[1].InnerText);
            Assert.Equal("NFe" + sChave, ((XmlElement)oDownload.GetElementsByTagName("infNFe")[0]).GetAttribute("Id"));
        }

        [Fact]
        public void SefazSemRespostaDaErro2EArquivoDeErro()
        {
            // PortaLivre returns a port it has just released, so nothing listens there and the
            // status call cannot connect. The old URL is kept so that finally restores it for the
            // other tests.
            string sUrl = Ambiente.Configurar("NFeStatusServico", "http://127.0.0.1:" + Ambiente.PortaLivre() + "/NfeStatusServico2");
            try
            {
                Assert.Equal(2, oNfe.Disponibilidade());
            }
            finally
            {
                Ambiente.Configurar("NFeStatusServico", sUrl);
            }
            Assert.StartsWith(MsgErro.ErroPreDefinido(ErroPadrao.FalhaEnvioXmlWS), oNfe.Erro);
            // The error file name is derived from the request stem, which is Mensagem without
            // PedSta. The file must hold the same text as Erro, read with Encoding.Default.
            Assert.Equal(oNfe.Erro, File.ReadAllText(Arquivo(Empresa.PastaErro, oNfe.Mensagem.Replace(ExtXml.PedSta, ""), ExtXml.PedSta, ExtXmlRet.Sta_ERR), Encoding.Default));
        }

        [Fact]
        public void PedidoInvalidoNaoEEnviado()
        {
            string sChave = Autorizar(206, Destinatario);

            // This request fails validation with return code 1 and Erro naming xJust. Nothing is
            // transmitted, so no RetCan file exists, but the signed AssCan request stays and fails
            // Validar the same way.
            Assert.Equal(1, oNfe.Cancelar("000000000000206", sChave, "352600000000001", "Erro de NF"));

            Assert.Contains("xJust", oNfe.Erro);
            Assert.Equal(oNfe.Erro, File.ReadAllText(Arquivo(Empresa.PastaErro, sChave, ExtXml.PedCan, ExtXmlRet.CanERR), Encoding.Default));
            Assert.False(File.Exists(Empresa.PastaEnvio + "\\" + sChave + ExtXmlRet.RetCan));
            Assert.Equal(1, oNfe.Validar(Empresa.PastaEnvio + "\\" + sChave + ExtXml.AssCan));
            Assert.Contains("xJust", oNfe.Erro);
        }
    }
}
