/*
 * Keeps a static table of the known XML types, filled by CriarListaIDXML. It must run before
 * ValidarXmls looks a type up; until then MaxID is 0 and no root element matches.
 */
using System.Collections.Generic;

namespace ClassLibrary
{
    /// <summary>
    /// Tipos de XML conhecidos: elemento raiz, arquivo de schema e descrição, com ID a partir de 1.
    /// </summary>
    public class SchemaXml
    {
        public int ID { get; set; }
        public string TagRaiz { get; set; }
        public string ArquivoXSD { get; set; }
        public string Descricao { get; set; }

        public static List<SchemaXml> ListaIDXML = new List<SchemaXml>();

        public static int MaxID { get { return ListaIDXML.Count; } }

        public static void CriarListaIDXML()
        {
            // Clearing first lets the table be rebuilt without duplicates, with IDs starting again
            // at 1.
            ListaIDXML.Clear();
            AdicionarTipo("NFe", "nfe_v3.10.xsd", "XML de NF-e");
            AdicionarTipo("enviNFe", "enviNFe_v3.10.xsd", "XML de envio de lote de NF-e");
            AdicionarTipo("consStatServ", "consStatServ_v3.10.xsd", "XML de consulta do status do serviço");
            AdicionarTipo("consSitNFe", "consSitNFe_v3.10.xsd", "XML de consulta da situação da NF-e");
            AdicionarTipo("inutNFe", "inutNFe_v3.10.xsd", "XML de inutilização de números de NF-e");
            AdicionarTipo("envEvento", "envEvento_v1.00.xsd", "XML de envio de evento da NF-e");
            AdicionarTipo("consNFeDest", "consNFeDest_v1.01.xsd", "XML de consulta de NF-e destinadas");
            AdicionarTipo("downloadNFe", "downloadNFe_v1.00.xsd", "XML de download de NF-e");
        }

        private static void AdicionarTipo(string sTagRaiz, string sArquivoXSD, string sDescricao)
        {
            // The ID is the position plus one, so the eight types get 1 to 8, and ValidarXmls
            // reads type n at index n - 1.
            ListaIDXML.Add(new SchemaXml { ID = ListaIDXML.Count + 1, TagRaiz = sTagRaiz, ArquivoXSD = sArquivoXSD, Descricao = sDescricao });
        }
    }
}
