/*
 * Builds the request XML documents for the NFe web services (inutilization, status query, lot
 * submission, recipient query, download, service status, manifestation, correction letter and
 * cancellation) and writes each one to the company's send folder. Every builder concatenates tags
 * into a string, fills them from its arguments and from the Empresa and ConfiguracaoApp settings,
 * and passes the text to GravarArquivoParaEnvio. That method parses the text as XML, saves it and
 * records the saved path in NomeXmlDadosMsg. XmlRetorno reads that path to name the response file,
 * so it must run after a builder on the same instance. The XmlDist methods wrap an already saved
 * document together with the service's reply text under a proc root element.
 */
using System;
using System.IO;
using System.Xml;
using NewClassLibrary.Enums;
using System.Text;

namespace ClassLibrary
{
	/// <summary>
	/// Classe responsável pela geração de todos os arquivos XML necessários a transmissão de
	/// NFe ( Envio, retorno, distribuição, cancelamento, inutilização e status de serviço)
	/// </summary>
	public class GerarXml
	{
		/// <summary>
		/// Helper used by Transmitir and XmlRetorno to read and delete files and to derive file
		/// names.
		/// </summary>
		protected Auxiliar oAux = new Auxiliar();

		public GerarXml()
		{
		}

        /// <summary>
        /// Erro
        /// </summary>
        public int Erro { get; set; }

        public string Mensagem { get; set; }

        /// <summary>
        /// NomeXmlDadosMsg
        /// </summary>
        public string NomeXmlDadosMsg { get; set; }

        /// <summary>
        /// ModeloXml
        /// </summary>
        public string ModeloXml { get; set; }

        /// <summary>
        /// NomeXml
        /// </summary>
        public string NomeXml { get; set; }

        /// <summary>
        /// Serviços
        /// </summary>
        public Servicos Servico { get; set; }

        #region "Geração de XML da NFe"

        /// <summary>
        /// sChave is read by position and must be at least 41 characters long: 2-3 ano, 4-17 CNPJ,
        /// 18-19 mod, 20-22 serie, 23-31 first number, 32-40 last number. Characters 0-1 are not
        /// read. The whole key also becomes the Id after "ID".
        /// </summary>
        public string Inutilizar(string sChave, string sJustificativa)
        {
            // The file is named after the whole key, so a second request with the same key
            // replaces the first file in the send folder.
            NomeXml = sChave + ExtXml.PedInu;
            
            System.Text.StringBuilder conteudo = new System.Text.StringBuilder();
            conteudo.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            conteudo.Append("<inutNFe xmlns=\"" + ConfiguracaoApp.nsURI + "\" versao=\"" + ConfiguracaoApp.VersaoXmlInut + "\">");
            conteudo.AppendFormat("<infInut Id=\"ID{0}\">", sChave);
            conteudo.AppendFormat("<tpAmb>{0}</tpAmb>", Empresa.tpAmb);
            conteudo.Append("<xServ>INUTILIZAR</xServ>");
            // The two-digit format pads a single-digit state code, so 5 is written as "05".
            conteudo.AppendFormat("<cUF>{0}</cUF>", Empresa.cUF.ToString("00"));
            conteudo.AppendFormat("<ano>{0}</ano>", sChave.Substring(2, 2));
            conteudo.AppendFormat("<CNPJ>{0}</CNPJ>", sChave.Substring(4, 14));
            conteudo.AppendFormat("<mod>{0}</mod>", sChave.Substring(18, 2));
            // int.Parse drops leading zeros, so "001" becomes serie 1 and "000000123" becomes 123.
            // Non-digit characters here throw FormatException before any file is written.
            conteudo.AppendFormat("<serie>{0}</serie>", int.Parse(sChave.Substring(20, 3)).ToString());
            conteudo.AppendFormat("<nNFIni>{0}</nNFIni>", int.Parse(sChave.Substring(23, 9)).ToString());
            conteudo.AppendFormat("<nNFFin>{0}</nNFFin>", int.Parse(sChave.Substring(32, 9)).ToString());
            // The justification is escaped, so characters such as '<' or '&' stay text.
            conteudo.AppendFormat("<xJust>{0}</xJust>", System.Security.SecurityElement.Escape(sJustificativa));
            conteudo.Append("</infInut>");
            conteudo.Append("</inutNFe>");

            return GravarArquivoParaEnvio(NomeXml, conteudo.ToString());
        }

		/// <summary>
		/// Builds a status query for one access key; pChave is written into chNFe unchanged and is
		/// also used as the base of the file name.
		/// </summary>
		public string Consultar(string pChave)
		{
		    NomeXml = pChave + ExtXml.PedSit;
            
            System.Text.StringBuilder conteudo = new System.Text.StringBuilder();
            conteudo.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            conteudo.Append("<consSitNFe versao=\"" + ConfiguracaoApp.VersaoXmlPedSit + "\" xmlns=\"" + ConfiguracaoApp.nsURI + "\">");
            conteudo.AppendFormat("<tpAmb>{0}</tpAmb>", Empresa.tpAmb);
            conteudo.AppendFormat("<tpEmis>{0}</tpEmis>", Empresa.tpEmis);
            conteudo.Append("<xServ>CONSULTAR</xServ>");
            conteudo.AppendFormat("<chNFe>{0}</chNFe>", pChave);
            conteudo.Append("</consSitNFe>");

            return GravarArquivoParaEnvio(NomeXml, conteudo.ToString());
		}

		/// <summary>
		/// Wraps a single signed NFe file in an enviNFe lot. The source file is deleted and the lot
		/// is saved under the lot number.
		/// </summary>
		public string Transmitir(string sArqNFe, int iLote)
		{
		    // The lot number is zero-padded to 15 digits, so lot 42 gives "000000000000042" both
		    // in the file name and in idLote.
		    NomeXml = iLote.ToString("000000000000000") + ExtXml.EnvLot;
           
            // Keeps the last three characters of the file name without its extension; for
            // "12345-nfe.xml" that is "nfe". A name shorter than three characters makes Substring
            // throw.
            ModeloXml = System.IO.Path.GetFileNameWithoutExtension(sArqNFe).Substring(System.IO.Path.GetFileNameWithoutExtension(sArqNFe).Length - 3, 3);

            //cria o cabeçalho do XML de envio e abre a tag enviNFe
            string sXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
            sXml += "<enviNFe xmlns=\"" + ConfiguracaoApp.nsURI + "\" versao=\"" + ConfiguracaoApp.VersaoXmlNFe + "\">";

            //adiciona a tag idLote
            sXml += "<idLote>" + iLote.ToString("000000000000000") + "</idLote>";

            //define que este será um envio síncrono
            sXml += "<indSinc>1</indSinc>";

            //carrega a NFe a ser incluida no lote de envio
            string NFe = oAux.XmlToString(sArqNFe);

            //adiciona a tag <NFe
            string tagAbre = "<NFe";
            // Everything from the first "<NFe" up to the end of the text is copied, which drops an
            // XML declaration or anything else in front of it. If "<NFe" is not found, IndexOf
            // returns -1 and Substring throws ArgumentOutOfRangeException.
            int posI = NFe.IndexOf(tagAbre);
            int tamanho = NFe.Length - posI;
            string tNFe = NFe.Substring(posI, tamanho);
            // The copied NFe text goes in unchanged, so its signature is kept byte for byte inside
            // the lot.
            sXml = sXml + tNFe;

            //fecha a tag do XML de envio
            sXml += "</enviNFe>";

            //exclui o arquivo da NFe de dentro da pasta de envio    

            oAux.DeletarArquivo(sArqNFe);

            //cria um novo arquivo Xml e salva dentro da pasta de envio
            return GravarArquivoParaEnvio(Empresa.PastaEnvio + "\\" + NomeXml, sXml);
		}

		/// <summary>
		/// iConsulta fills indNFe and sNSU fills ultNSU as given; indEmi is always 0. The file is
		/// named after sLote.
		/// </summary>
		public string ConsultEmit(int iConsulta, string sNSU, string sLote)
		{
            NomeXml = sLote + ExtXml.PedEmt;

            System.Text.StringBuilder conteudo = new System.Text.StringBuilder();
            conteudo.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            conteudo.Append("<consNFeDest versao=\"" + ConfiguracaoApp.VersaoXmlConsNFeDest + "\" xmlns=\"" + ConfiguracaoApp.nsURI + "\">");
            conteudo.AppendFormat("<tpAmb>{0}</tpAmb>", Empresa.tpAmb.ToString());
            conteudo.AppendFormat("<cUF>{0}</cUF>", Empresa.cUF);
            conteudo.AppendFormat("<tpEmis>{0}</tpEmis>", Empresa.tpEmis);
            conteudo.Append("<xServ>CONSULTAR NFE DEST</xServ>");
            conteudo.AppendFormat("<CNPJ>{0}</CNPJ>", Empresa.CNPJ);
            conteudo.AppendFormat("<indNFe>{0}</indNFe>", iConsulta.ToString());
            conteudo.Append("<indEmi>0</indEmi>");
            conteudo.AppendFormat("<ultNSU>{0}</ultNSU>", sNSU);
            conteudo.Append("</consNFeDest>");

            return GravarArquivoParaEnvio(NomeXml, conteudo.ToString());
		}

		/// <summary>
		/// Builds a download request for one key, identifying the requester by the company CNPJ.
		/// </summary>
		public string DownLoadNfe(string sChave)
		{
            NomeXml = sChave + ExtXml.PedDwn;
 
            System.Text.StringBuilder conteudo = new System.Text.StringBuilder();
            conteudo.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            conteudo.Append("<downloadNFe versao=\"" + ConfiguracaoApp.VersaoXmlDownLoadNfe + "\" xmlns=\"" + ConfiguracaoApp.nsURI + "\">");
            conteudo.AppendFormat("<tpAmb>{0}</tpAmb>", Empresa.tpAmb.ToString());
            conteudo.AppendFormat("<cUF>{0}</cUF>", Empresa.cUF);
            conteudo.AppendFormat("<tpEmis>{0}</tpEmis>", Empresa.tpEmis);
            conteudo.Append("<xServ>DOWNLOAD NFE</xServ>");
            conteudo.AppendFormat("<CNPJ>{0}</CNPJ>", Empresa.CNPJ);
            conteudo.AppendFormat("<chNFe>{0}</chNFe>", sChave);
            conteudo.Append("</downloadNFe>");

            return GravarArquivoParaEnvio(NomeXml, conteudo.ToString());
		}

		/// <summary>
		/// The file name comes from the current time down to the second, so two calls in the same
		/// second produce the same name and the later file replaces the earlier one.
		/// </summary>
		public string StatusServico()
		{
            NomeXml = System.DateTime.Now.ToString("yyyyMMddTHHmmss") + ExtXml.PedSta;

            System.Text.StringBuilder conteudo = new System.Text.StringBuilder();
            conteudo.Append(@"<?xml version=""1.0"" encoding=""UTF-8""?>");
            conteudo.Append(@"<consStatServ versao=""" + ConfiguracaoApp.VersaoXmlStatusServico + @""" xmlns=""" + ConfiguracaoApp.nsURI + @""">");
            conteudo.AppendFormat("<tpAmb>{0}</tpAmb>", Empresa.tpAmb);
            conteudo.AppendFormat("<cUF>{0}</cUF>", Empresa.cUF);
            conteudo.AppendFormat("<tpEmis>{0}</tpEmis>", Empresa.tpEmis);
            conteudo.Append("<xServ>STATUS</xServ>");
            conteudo.Append("</consStatServ>");

            return GravarArquivoParaEnvio(NomeXml, conteudo.ToString());
		}

		/// <summary>
		/// The event code cEvento is written both as tpEvento and as the start of the Id, followed
		/// by the key and the two sequence characters taken from the lot.
		/// </summary>
		public string Manifestar(string sLote, string sChaveNFe, string cEvento, string sEvento, string sJustificativa)
		{
            // Characters 13-14 of the lot are the event sequence, so the lot must be at least 15
            // characters long. For example, a lot ending in "03" gives the suffix "03" and
            // nSeqEvento 3.
            NomeXml = sChaveNFe + sLote.Substring(13, 2) + ExtXml.PedMan;

            System.Text.StringBuilder conteudo = new System.Text.StringBuilder();
            conteudo.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            conteudo.Append("<envEvento versao=\"" + ConfiguracaoApp.VersaoXmlEnvEvento + "\" xmlns=\"" + ConfiguracaoApp.nsURI + "\">");
            conteudo.AppendFormat("<idLote>{0}</idLote>", sLote);
            conteudo.Append("<evento versao=\"" + ConfiguracaoApp.VersaoXmlManifEvento + "\" xmlns=\"" + ConfiguracaoApp.nsURI + "\">");
            // With cEvento "210200" and a lot ending in "01", the Id is "ID210200" + key + "01".
            conteudo.AppendFormat("<infEvento Id=\"ID{0}{1}{2}\">", cEvento, sChaveNFe, sLote.Substring(13, 2));
            conteudo.AppendFormat("<cOrgao>{0}</cOrgao>", Empresa.cUF.ToString());
            conteudo.AppendFormat("<tpAmb>{0}</tpAmb>", Empresa.tpAmb.ToString());
            conteudo.AppendFormat("<CNPJ>{0}</CNPJ>", Empresa.CNPJ);
            conteudo.AppendFormat("<chNFe>{0}</chNFe>", sChaveNFe);
            conteudo.AppendFormat("<dhEvento>{0}</dhEvento>", Empresa.dhEvento);
            conteudo.AppendFormat("<tpEvento>{0}</tpEvento>", cEvento);
            // The same two lot characters are parsed as a number, so "01" becomes 1. Non-digits
            // there throw FormatException.
            conteudo.AppendFormat("<nSeqEvento>{0}</nSeqEvento>", int.Parse(sLote.Substring(13, 2)).ToString());
            conteudo.AppendFormat("<verEvento>{0}</verEvento>", ConfiguracaoApp.VersaoXmlManifEvento);
            conteudo.Append("<detEvento versao=\"" + ConfiguracaoApp.VersaoXmlManifEvento + "\">");
            // The event description is escaped like the justification, so markup characters stay
            // text.
            conteudo.AppendFormat("<descEvento>{0}</descEvento>", System.Security.SecurityElement.Escape(sEvento));

            // Only event code 210240 gets an xJust element; for every other code sJustificativa is
            // ignored.
            if (cEvento == "210240")
            {
                conteudo.AppendFormat("<xJust>{0}</xJust>", System.Security.SecurityElement.Escape(sJustificativa));
            }

            conteudo.Append("</detEvento>");
            conteudo.Append("</infEvento>");
            conteudo.Append("</evento>");
            conteudo.Append("</envEvento>");    

            return GravarArquivoParaEnvio(NomeXml, conteudo.ToString());
		}

		/// <summary>
		/// Builds a correction-letter event with fixed type 110110. As in Manifestar, characters
		/// 13-14 of sLote give the sequence, so sLote must be at least 15 characters long.
		/// </summary>
		public string Corrigir(string sLote, string sChaveNFe, string sJustificativa)
		{
            // The sequence is part of the file name, so letters with different sequences for the
            // same key are kept as separate files.
            NomeXml = sChaveNFe + sLote.Substring(13, 2) + ExtXml.PedCar;

            System.Text.StringBuilder conteudo = new System.Text.StringBuilder();
            conteudo.Append(@"<?xml version=""1.0"" encoding=""utf-8""?>");
            conteudo.Append(@"<envEvento versao=""" + ConfiguracaoApp.VersaoXmlEnvEvento + @""" xmlns=""" + ConfiguracaoApp.nsURI + @""">");
            conteudo.AppendFormat("<idLote>{0}</idLote>", sLote);
            conteudo.Append(@"<evento versao=""" + ConfiguracaoApp.VersaoXmlCartaEvento + @""" xmlns=""" + ConfiguracaoApp.nsURI + @""">");
            // For sequence "02" the Id is "ID110110" + key + "02" and nSeqEvento is 2.
            conteudo.AppendFormat("<infEvento Id=\"ID110110{0}{1}\">", sChaveNFe, sLote.Substring(13, 2));
            conteudo.AppendFormat("<cOrgao>{0}</cOrgao>", Empresa.cUF.ToString());
            conteudo.AppendFormat("<tpAmb>{0}</tpAmb>", Empresa.tpAmb.ToString());
            conteudo.AppendFormat("<CNPJ>{0}</CNPJ>", Empresa.CNPJ);
            conteudo.AppendFormat("<chNFe>{0}</chNFe>", sChaveNFe);
            conteudo.AppendFormat("<dhEvento>{0}</dhEvento>", Empresa.dhEvento);
            conteudo.Append("<tpEvento>110110</tpEvento>");
            conteudo.AppendFormat("<nSeqEvento>{0}</nSeqEvento>", int.Parse(sLote.Substring(13, 2)).ToString());
            conteudo.AppendFormat("<verEvento>{0}</verEvento>", ConfiguracaoApp.VersaoXmlCartaEvento);
            conteudo.Append("<detEvento versao=\"" + ConfiguracaoApp.VersaoXmlCartaEvento + "\">");
            conteudo.Append("<descEvento>Carta de Correcao</descEvento>");
            // The correction text is escaped; the usage-conditions text below is a fixed literal
            // and the same in every letter.
            conteudo.AppendFormat("<xCorrecao>{0}</xCorrecao>", System.Security.SecurityElement.Escape(sJustificativa));
            conteudo.Append("<xCondUso>A Carta de Correcao e disciplinada pelo paragrafo 1o-A do art. 7o do Convenio S/N, de 15 de dezembro de 1970 e pode ser utilizada para regularizacao de erro ocorrido na emissao de documento fiscal, desde que o erro nao esteja relacionado com: I - as variaveis que determinam o valor do imposto tais como: base de calculo, aliquota, diferenca de preco, quantidade, valor da operacao ou da prestacao; II - a correcao de dados cadastrais que implique mudanca do remetente ou do destinatario; III - a data de emissao ou de saida.</xCondUso>");
            conteudo.Append("</detEvento>");
            conteudo.Append("</infEvento>");
            conteudo.Append("</evento>");
            conteudo.Append("</envEvento>");    
            
            return GravarArquivoParaEnvio(NomeXml, conteudo.ToString());
		}

        /// <summary>
        /// Gera o arquivo XML solicitando o cancelamento da NFe.
        /// </summary>
		public string Cancelar(string sLote, string sChaveNFe, string sProtocolo, string sJustificativa)
		{
            // Unlike the other events, the file name has no sequence suffix, so a repeated
            // cancellation for the same key replaces the earlier file.
            NomeXml = sChaveNFe + ExtXml.PedCan;

            System.Text.StringBuilder conteudo = new System.Text.StringBuilder();
            conteudo.Append(@"<?xml version=""1.0"" encoding=""utf-8""?>");
            conteudo.Append(@"<envEvento versao=""" + ConfiguracaoApp.VersaoXmlEnvEvento + @""" xmlns=""" + ConfiguracaoApp.nsURI + @""">");
            conteudo.AppendFormat("<idLote>{0}</idLote>", sLote);
            conteudo.Append(@"<evento versao=""" + ConfiguracaoApp.VersaoXmlCancEvento + @""" xmlns=""" + ConfiguracaoApp.nsURI + @""">");
            // The sequence is fixed at "01" in the Id and 1 in nSeqEvento, and sLote is used only
            // for idLote, so no length rule applies to it here.
            conteudo.AppendFormat("<infEvento Id=\"ID110111{0}01\">", sChaveNFe);
            conteudo.AppendFormat("<cOrgao>{0}</cOrgao>", Empresa.cUF.ToString());
            conteudo.AppendFormat("<tpAmb>{0}</tpAmb>", Empresa.tpAmb.ToString());
            conteudo.AppendFormat("<CNPJ>{0}</CNPJ>", Empresa.CNPJ);
            conteudo.AppendFormat("<chNFe>{0}</chNFe>", sChaveNFe);
            conteudo.AppendFormat("<dhEvento>{0}</dhEvento>", Empresa.dhEvento);
            conteudo.Append("<tpEvento>110111</tpEvento>");
            conteudo.Append("<nSeqEvento>1</nSeqEvento>");
            conteudo.AppendFormat("<verEvento>{0}</verEvento>", ConfiguracaoApp.VersaoXmlCancEvento);
            conteudo.Append("<detEvento versao=\"" + ConfiguracaoApp.VersaoXmlCancEvento + "\">");
            conteudo.Append("<descEvento>Cancelamento</descEvento>");
            // The protocol number is written unescaped, while the justification is escaped.
            conteudo.AppendFormat("<nProt>{0}</nProt>", sProtocolo);
            conteudo.AppendFormat("<xJust>{0}</xJust>", System.Security.SecurityElement.Escape(sJustificativa));
            conteudo.Append("</detEvento>");
            conteudo.Append("</infEvento>");
            conteudo.Append("</evento>");
            conteudo.Append("</envEvento>");    
            
            return GravarArquivoParaEnvio(NomeXml, conteudo.ToString());
		}

        #endregion

        /// <summary>
        /// Gera o arquivo XmlProc
        /// </summary>
        public void XmlDistNFe(string sArqNFe, string sChave, string strProtNFe)
        {
            // Combines the signed NFe with the authorization protocol text into an nfeProc file.
            // If sArqNFe does not exist, nothing is written and no error is raised.
            StreamWriter oSW = null;
            try
            {
                if (File.Exists(sArqNFe))
                {
                    XmlDocument doc = new XmlDocument();
                    // With the resolver set to null, no external DTDs or entities are fetched
                    // while loading. The other loads in this class do the same.
                    doc.XmlResolver = null;
                    doc.Load(sArqNFe);

                    XmlNodeList nodeNFe = doc.GetElementsByTagName("NFe");

                    // Only the first element named NFe is used. If there is none, the indexer
                    // returns null and reading OuterXml throws NullReferenceException.
                    XmlNode no = nodeNFe[0];
                    string NFe = no.OuterXml;

                    string sXmldistNFe = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                    sXmldistNFe += "<nfeProc xmlns=\"" + ConfiguracaoApp.nsURI + "\" versao=\"" + ConfiguracaoApp.VersaoXmlNFe + "\">";
                    sXmldistNFe += NFe;
                    // strProtNFe is appended as raw text and is not parsed, so the output is
                    // well-formed only if that text is.
                    sXmldistNFe += strProtNFe;
                    sXmldistNFe += "</nfeProc>";

                    //(122232222222533-procNfe.xml)
                    string arqXmlNFe = Empresa.PastaEnvio + "\\" + sChave + ExtXmlRet.ProcNFe;

                    // File.CreateText overwrites an existing proc file for the same key.
                    oSW = File.CreateText(arqXmlNFe);

                    oSW.Write(sXmldistNFe);
                    oSW.Close();
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (oSW != null)
                    oSW.Close();
            }
        }

        /// <summary>
        /// Gera o arquivo XmlProcInut
        /// </summary>
        public void XmlDistInut(string sArqInutNFe, string sStrRetInutNFe)
        {
            // Wraps the first inutNFe element of the saved request and the service reply text in
            // procInutNFe. The output file sits beside the input file.
            StreamWriter oSW = null;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(sArqInutNFe);

                XmlNodeList infInut = doc.GetElementsByTagName("inutNFe");

                XmlNode no = infInut[0];
                string inutNFe = no.OuterXml;

                string sXmldistInut = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                sXmldistInut += "<procInutNFe xmlns=\"" + ConfiguracaoApp.nsURI + "\" versao=\"" + ConfiguracaoApp.VersaoXmlInut + "\">";
                sXmldistInut += inutNFe;
                sXmldistInut += sStrRetInutNFe;
                sXmldistInut += "</procInutNFe>";

                // The output name swaps ExtXml.AssInu for ExtXmlRet.RetInu. If the path does not
                // contain AssInu, Replace leaves it unchanged and the input file itself is
                // overwritten.
                string arqXmlDistInut = sArqInutNFe.Replace(ExtXml.AssInu, ExtXmlRet.RetInu);
                oSW = File.CreateText(arqXmlDistInut);

                oSW.Write(sXmldistInut);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (oSW != null)
                {
                    oSW.Close();
                }
            }
        }

        /// <summary>
        /// Gera o arquivo M-XmlProcMani
        /// </summary>
        public void XmlDistManif(string sArqManifNFe, string sStrRetManifNFe)
        {
            // Same wrapping as XmlDistInut, for a manifestation event: the first envEvento element
            // plus the reply text go under procEventoNFe, versioned with the manifestation
            // version.
            StreamWriter oSW = null;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(sArqManifNFe);

                XmlNodeList infManiNFe = doc.GetElementsByTagName("envEvento");

                XmlNode no = infManiNFe[0];
                string maniNFe = no.OuterXml;

                string sXmldistManiNFe = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                sXmldistManiNFe += "<procEventoNFe xmlns=\"" + ConfiguracaoApp.nsURI + "\" versao=\"" + ConfiguracaoApp.VersaoXmlManifEvento + "\">";
                sXmldistManiNFe += maniNFe;
                sXmldistManiNFe += sStrRetManifNFe;
                sXmldistManiNFe += "</procEventoNFe>";

                // The name mapping follows the same rule: the AssMan part becomes RetMan, and a
                // path without it is written back over the input.
                string arqXmlManiNFe = sArqManifNFe.Replace(ExtXml.AssMan, ExtXmlRet.RetMan);
                oSW = File.CreateText(arqXmlManiNFe);
                
                oSW.Write(sXmldistManiNFe);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (oSW != null)
                {
                    oSW.Close();
                }
            }
        }

        /// <summary>
        /// Gera o arquivo M-XmlProcCcg
        /// </summary>
        public void XmlDistCart(string sArqCartNFe, string sStrRetCartNFe)
        {
            // Same procedure for a correction letter, using the correction-event version in the
            // root element.
            StreamWriter oSW = null;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(sArqCartNFe);

                XmlNodeList infCartNFe = doc.GetElementsByTagName("envEvento");

                XmlNode no = infCartNFe[0];
                string cartNFe = no.OuterXml;

                string sXmldistCartNFe = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                sXmldistCartNFe += "<procEventoNFe xmlns=\"" + ConfiguracaoApp.nsURI + "\" versao=\"" + ConfiguracaoApp.VersaoXmlCartaEvento + "\">";
                sXmldistCartNFe += cartNFe;
                sXmldistCartNFe += sStrRetCartNFe;
                sXmldistCartNFe += "</procEventoNFe>";

                // The AssCar part becomes RetCar; a path without it leaves the name unchanged.
                string arqXmlCartNFe = sArqCartNFe.Replace(ExtXml.AssCar, ExtXmlRet.RetCar);
                oSW = File.CreateText(arqXmlCartNFe);

                oSW.Write(sXmldistCartNFe);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (oSW != null)
                {
                    oSW.Close();
                }
            }
        }

        /// <summary>
        /// rev029
        /// Gera o arquivo M-XmlProcCancNFe.xml
        /// </summary>
        public void XmlDistCanc(string sArqCancNFe, string sStrRetCancNFe)
        {
            // Same procedure for a cancellation event, using the cancellation-event version in the
            // root element.
            StreamWriter oSW = null;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(sArqCancNFe);

                XmlNodeList infCancNFe = doc.GetElementsByTagName("envEvento");

                XmlNode no = infCancNFe[0];
                string cancNFe = no.OuterXml;

                string sXmldistCancNFe = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                sXmldistCancNFe += "<procEventoNFe xmlns=\"" + ConfiguracaoApp.nsURI + "\" versao=\"" + ConfiguracaoApp.VersaoXmlCancEvento + "\">";
                sXmldistCancNFe += cancNFe;
                sXmldistCancNFe += sStrRetCancNFe;
                sXmldistCancNFe += "</procEventoNFe>";

                // The AssCan part becomes RetCan; a path without it leaves the name unchanged.
                string arqXmlCancNFe = sArqCancNFe.Replace(ExtXml.AssCan, ExtXmlRet.RetCan);
                oSW = File.CreateText(arqXmlCancNFe);

                oSW.Write(sXmldistCancNFe);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (oSW != null)
                {
                    oSW.Close();
                }
            }
        }

        /// <summary>
        /// Extrair o nome base do arquivo de Envio e cria o arquivo -ret.xml
        /// </summary>
        /// <param name="sFinalArqEnvio"></param> Extensão para o arquivo de Envio
        /// <param name="sFinalArqRetorno"></param> Extensão para o arquivo de Retorno
        /// <param name="sConteudoXmlRetorno"></param> Conteúdo do arquivo de Retorno
        public void XmlRetorno(string sFinalArqEnvio, string sFinalArqRetorno, string sConteudoXmlRetorno)
        {
            try
            {
                // Writes into Empresa.PastaRetorno; the four-argument overload does the work.
                XmlRetorno(sFinalArqEnvio, sFinalArqRetorno, sConteudoXmlRetorno, Empresa.PastaRetorno);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Saves a service reply as a file named after the last request this instance saved. It
        /// also deletes that request's matching file in the error folder.
        /// </summary>
        public void XmlRetorno(string sFinalArqEnvio, string sFinalArqRetorno, string sConteudoXmlRetorno, string sPastaRetorno)
        {
            StreamWriter oSW = null;
            try
            {
                // NomeXmlDadosMsg is set only by GravarArquivoParaEnvio, so a builder must run
                // first on this instance. If none has run, the value is null when passed to
                // ExtrairNomeArquivo.
                NomeXml = oAux.ExtrairNomeArquivo(NomeXmlDadosMsg, sFinalArqEnvio) + sFinalArqRetorno;

                // The error-folder file name is built from the same request name with ".xml" as
                // the suffix.
                oAux.DeletarArqXmlErro(Empresa.PastaErro + "\\" + oAux.ExtrairNomeArquivo(NomeXmlDadosMsg, ".xml") + ".xml");

                string arqNFeRet = sPastaRetorno + "\\" + NomeXml;

                oSW = File.CreateText(arqNFeRet);

                // The reply is written as given after a declaration and CRLF, without parsing, so
                // a malformed reply is still saved.
                oSW.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" + sConteudoXmlRetorno);
            }
            catch (Exception ex)
            {
                // relança o erro para que a camada de cima possa tomar uma providência
                throw ex;
            }
            finally
            {
                if(oSW != null)
                {
                    oSW.Close();
                }
            }
        }

        /// <summary>
        /// Grava o arquivo flag de envio em disco
        /// </summary>
        protected string GravarArquivoParaEnvio(string pArqXml, string pConteudo)
        {
            // Only the file name of pArqXml is kept; any folder in it is replaced by
            // Empresa.PastaEnvio. This is why Transmitir's prefixed path and the other builders'
            // bare names end up in the same place.
            string caminho = Empresa.PastaEnvio + "\\" + Path.GetFileName(pArqXml);
            
            FileInfo fi = new FileInfo(caminho);
            if (fi.Exists)
            {
                // The old file is deleted before the new content is parsed. If parsing below
                // throws, the folder is left with no file of that name.
                fi.Delete();
            }


            // Loading the text into XmlDocument rejects malformed content with an XmlException
            // before anything is saved.
            MemoryStream ms = Auxiliar.StringXmlToStream(pConteudo);
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            // Whitespace is preserved so the saved file keeps the content as built, including the
            // embedded NFe in Transmitir.
            doc.PreserveWhitespace = true;
            doc.Load(ms);
            doc.Save(caminho);
            // Records the full saved path for XmlRetorno, which derives the reply file name from
            // it.
            NomeXmlDadosMsg = caminho;


            return caminho;
        }

    }
}
