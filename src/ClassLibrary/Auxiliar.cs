/*
 * File helpers for the document services: deleting, moving and naming XML and error files, writing
 * error text into Empresa.PastaErro, checking an XML file against the schema chosen for it, and
 * turning XML text into a stream or a file into text. ExtrairNomeArquivo derives base names by
 * stripping a known suffix by length. The error-folder helpers then append a new suffix to that
 * base. Both move helpers delete an existing target before moving. URLws separately holds the
 * service URLs.
 */
using System;
using System.Text;
using System.IO;

namespace ClassLibrary
{
    public class Auxiliar
    {
        public void DeletarArquivo(string sArq)
        {
            // A missing file is a no-op, so callers can delete unconditionally.
            if (File.Exists(sArq))
            {
                FileInfo flArquivo = new FileInfo(sArq);
                flArquivo.Delete();
            }
        }
        public void DeletarArqXmlErro(string pArq)
        {
            try
            {
                DeletarArquivo(pArq);
            }
            catch (System.IO.IOException exc) 
            {
                throw exc;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }       
        public void GravarArqErroServico(string sArq, string sFinalArqEnvio, string sFinalArqErro, string sErro)
        {
            try
            {
                // Example: sArq "C:\in\123-ped-sta.xml" with sFinalArqEnvio "-ped-sta.xml" and
                // sFinalArqErro "-sta.err" gives PastaErro\123-sta.err.
                string sArqErro = Empresa.PastaErro + "\\" + ExtrairNomeArquivo(sArq, sFinalArqEnvio) + sFinalArqErro;
                // WriteAllText overwrites any earlier error file of the same name;
                // Encoding.Default is the system code page, unlike the UTF-8 used by
                // StringXmlToStream.
                File.WriteAllText(sArqErro, sErro, System.Text.Encoding.Default);
            }
            catch (System.IO.IOException exc)
            {
                throw exc;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// UTF-8, as the XML declarations say, so accented letters pass unchanged.
        /// </summary>
        public static MemoryStream StringXmlToStream(string strXml)
        {
            System.Text.UTF8Encoding enc = new System.Text.UTF8Encoding();
            // GetBytes emits no byte-order mark, so the stream starts directly with the XML text.
            byte[] bytXML = enc.GetBytes(strXml);
            MemoryStream ms = new MemoryStream(bytXML);
            ms.Seek(0, System.IO.SeekOrigin.Begin);
            return ms;
        }
        public void MoveArqErro(string sArq, string sExtArq)
        {
            try
            {
                // A missing source is skipped silently, with no error raised.
                if (File.Exists(sArq))
                {
                    string sArqErro = Empresa.PastaErro + "\\" + ExtrairNomeArquivo(sArq, sExtArq) + sExtArq;
                    // FileInfo.MoveTo throws if the target exists, so an earlier error copy of the
                    // same name is removed first and the newer file replaces it.
                    if (File.Exists(sArqErro))
                    {
                        DeletarArquivo(sArqErro);
                    }
                    FileInfo flArq = new FileInfo(sArq);
                    flArq.MoveTo(sArqErro);
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        public void MoveArqErro(string sArq)
        {
            try
            {
                // Path.GetExtension keeps the dot, so "123-nfe.xml" loses only ".xml", gets it
                // back, and arrives as PastaErro\123-nfe.xml under its own name.
                MoveArqErro(sArq, Path.GetExtension(sArq));
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        public void MoverArquivo(string sArqOrigem, string sArqDestino)
        {
            try
            {
                if (File.Exists(sArqOrigem))
                {
                    // Same delete-then-move order as MoveArqErro, so the destination is replaced
                    // instead of making MoveTo fail.
                    if (File.Exists(sArqDestino))
                    {
                        DeletarArquivo(sArqDestino);
                    }
                    FileInfo flArq = new FileInfo(sArqOrigem);
                    flArq.MoveTo(sArqDestino);
                }
            }
            catch (System.IO.IOException exc)
            {
                throw exc;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        public string  ExtrairNomeArquivo(string sArq, string sFinal)
        {
            FileInfo flArqXml = new FileInfo(sArq);
            string sNomeArquivo = flArqXml.Name;
            // Cuts sFinal.Length characters off the end without checking they match: "123-nfe.xml"
            // (11 chars) with "-nfe.xml" (8) gives "123", and a suffix longer than the name throws
            // ArgumentOutOfRangeException.
            sNomeArquivo = sNomeArquivo.Substring(0, sNomeArquivo.Length - (sFinal.Length));
            return sNomeArquivo;
        }
        public string ValidarArqXml(string pArq, int iSchemaXml)
        {
            string sRetorno = string.Empty;
            ValidarXmls oValidar = new ValidarXmls();
            // TipoArquivoXml fills nRetornoTipoArquivo and sArquivoSchema from the file and
            // iSchemaXml, so it must run before the range check below.
            oValidar.TipoArquivoXml(pArq, iSchemaXml);
            Empresa.GravarLogs("ValidarArqXml: " + pArq + " - " + iSchemaXml.ToString());
            // Only IDs from 1 to SchemaXml.MaxID name a schema to validate against; any other
            // result returns sRetornoTipoArquivo as the message. An empty return means the file
            // passed.
            if (oValidar.nRetornoTipoArquivo >= 1 && oValidar.nRetornoTipoArquivo <= SchemaXml.MaxID)
            {
                Empresa.GravarLogs("ValidarArqXml: " + Empresa.PastaXsd + "\\" + oValidar.sArquivoSchema);
                oValidar.Validar(pArq, Empresa.PastaXsd + "\\" + oValidar.sArquivoSchema);
                if (oValidar.Erro != 0)
                {
                    sRetorno = oValidar.Mensagem;
                }
            }
            else
            {
                sRetorno = oValidar.sRetornoTipoArquivo;
            }

            return sRetorno;
        }
        public string XmlToString(string sNomeArquivoXml)
        {
            string sRetorno = string.Empty;

            StreamReader objReader = null;

            try
            {
                //~~> Abre o arquivo XML
                objReader = File.OpenText(sNomeArquivoXml);
                //~~> Pega o conteúdo do XML
                sRetorno = objReader.ReadToEnd();
            }
            catch (Exception exc)
            {
                throw exc;
            }
            //~~> Fecha o arquivo!
            if (objReader != null)
            {
                objReader.Close();
            }
            return sRetorno;
        }
    }
    #region URLws
    /// <summary>
    /// Holds one web service URL per operation; each stays null until assigned.
    /// </summary>
    public class URLws
    {
        #region URLWsFields
        private string _NFeAutorizacao;
        private string _NFeRetAutorizacao;
        private string _NFeRecepcaoEvento;
        private string _NFeInutilizacao;
        private string _NFeConsulta;
        private string _NFeStatusServico;
        private string _NFeConsultaNFeDest;
        private string _NFeDownload;
        #endregion //campos
        #region URLWsProperties
        public string NFeAutorizacao { get { return _NFeAutorizacao; } set { _NFeAutorizacao = value; } }
        public string NFeRetAutorizacao { get { return _NFeRetAutorizacao; } set { _NFeRetAutorizacao = value; } }
        public string NFeRecepcaoEvento { get { return _NFeRecepcaoEvento; } set { _NFeRecepcaoEvento = value; } }
        public string NFeInutilizacao { get { return _NFeInutilizacao; } set { _NFeInutilizacao = value; } }
        public string NFeConsulta { get { return _NFeConsulta; } set { _NFeConsulta = value; } }
        public string NFeStatusServico { get { return _NFeStatusServico; } set { _NFeStatusServico = value; } }
        public string NFeConsultaNFeDest { get { return _NFeConsultaNFeDest; } set { _NFeConsultaNFeDest = value; } }
        public string NFeDownload { get { return _NFeDownload; } set { _NFeDownload = value; } }
        #endregion //propriedades
    }
    #endregion
}
