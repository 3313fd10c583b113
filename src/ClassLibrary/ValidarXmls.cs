/*
 * Works out which known type an XML file is, and validates a file against an XSD. TipoArquivoXml
 * reports through nRetornoTipoArquivo, sArquivoSchema and sRetornoTipoArquivo, and relies on the
 * SchemaXml table being built. Validar reports through Erro and Mensagem, collecting every problem
 * in one buffer.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;

namespace ClassLibrary
{
    /// <summary>
    /// Identifica o tipo de um XML pelo seu elemento raiz e o valida contra o schema desse tipo.
    /// </summary>
    public class ValidarXmls
    {
        public int nRetornoTipoArquivo { get; set; }
        public string sArquivoSchema { get; set; }
        public string sRetornoTipoArquivo { get; set; }
        public int Erro { get; set; }
        public string Mensagem { get; set; }

        private StringBuilder sbMensagem = new StringBuilder();

        /// <summary>
        /// Um código fora de 1..MaxID faz procurar o tipo pelo elemento raiz do arquivo. Arquivo
        /// inexistente, ilegível ou de raiz desconhecida dá um código acima de MaxID.
        /// </summary>
        public void TipoArquivoXml(string pArquivo, int iSchemaXml)
        {
            // A code in 1..MaxID is used as given, and the file is never opened. Otherwise
            // failures are coded past the table: with eight types, 9 means not found, 10
            // unreadable and 11 unknown root.
            if (iSchemaXml < 1 || iSchemaXml > SchemaXml.MaxID)
            {
                iSchemaXml = SchemaXml.MaxID + 1;
                if (!File.Exists(pArquivo))
                {
                    sRetornoTipoArquivo = "Arquivo XML não encontrado: " + pArquivo;
                    nRetornoTipoArquivo = iSchemaXml;
                    return;
                }
                string sTagRaiz;
                try
                {
                    // Reads only up to the first element, so a file malformed further on still
                    // gets a type here.
                    using (XmlReader oLeitor = XmlReader.Create(File.OpenRead(pArquivo)))
                    {
                        oLeitor.MoveToContent();
                        // LocalName drops any prefix and namespace, so only the bare element name
                        // is matched against TagRaiz.
                        sTagRaiz = oLeitor.LocalName;
                    }
                }
                catch (Exception ex)
                {
                    sRetornoTipoArquivo = "Não foi possível ler o arquivo XML " + pArquivo + ": " + ex.Message;
                    nRetornoTipoArquivo = iSchemaXml + 1;
                    return;
                }
                SchemaXml oTipo = SchemaXml.ListaIDXML.Find(t => t.TagRaiz == sTagRaiz);
                if (oTipo == null)
                {
                    sRetornoTipoArquivo = "Não foi possível identificar o tipo do arquivo XML " + pArquivo + ": elemento raiz <" + sTagRaiz + "> desconhecido";
                    nRetornoTipoArquivo = iSchemaXml + 2;
                    return;
                }
                iSchemaXml = oTipo.ID;
            }
            SchemaXml oSchema = SchemaXml.ListaIDXML[iSchemaXml - 1];
            nRetornoTipoArquivo = oSchema.ID;
            sArquivoSchema = oSchema.ArquivoXSD;
            sRetornoTipoArquivo = oSchema.Descricao;
        }

        /// <summary>
        /// Erro 0 quando o XML é válido; senão 1, com as queixas do validador em Mensagem. Os
        /// schemas incluídos são lidos da pasta do schema.
        /// </summary>
        public void Validar(string pArquivo, string pSchema)
        {
            Erro = 0;
            // The buffer is a field, so it is emptied at the start of each call.
            sbMensagem.Clear();
            try
            {
                XmlSchema oSchema = LerSchema(pSchema);
                foreach (XmlSchemaExternal oInclude in oSchema.Includes)
                {
                    // Each include, import or redefine is read from the main schema's folder. For
                    // example, "C:\s\a.xsd" with location "b.xsd" gives "C:\s\b.xsd". With no
                    // backslash, LastIndexOf gives -1 and the location is used alone. This loop
                    // loads only the first level.
                    oInclude.Schema = LerSchema(pSchema.Substring(0, pSchema.LastIndexOf('\\') + 1) + oInclude.SchemaLocation);
                }
                XmlReaderSettings oConfig = new XmlReaderSettings();
                oConfig.ValidationType = ValidationType.Schema;
                // With no resolver, the set uses the schemas loaded above instead of fetching
                // their locations itself.
                oConfig.Schemas.XmlResolver = null;
                oConfig.Schemas.Add(oSchema);
                // With a handler attached, validation errors are collected instead of thrown, so
                // all of them reach Mensagem.
                oConfig.ValidationEventHandler += (sender, e) => sbMensagem.AppendLine(e.Message);
                using (XmlReader oLeitor = XmlReader.Create(File.OpenRead(pArquivo), oConfig))
                {
                    // Validation happens as the reader moves, so the whole file must be read.
                    while (oLeitor.Read()) { }
                }
            }
            catch (Exception ex)
            {
                // Missing files, malformed XML and unreadable schemas end up here, and also give
                // Erro 1.
                sbMensagem.AppendLine(ex.Message);
            }
            if (sbMensagem.Length > 0)
            {
                Erro = 1;
            }
            Mensagem = sbMensagem.ToString();
        }

        private static XmlSchema LerSchema(string pSchema)
        {
            using (FileStream oArquivo = File.OpenRead(pSchema))
            {
                return XmlSchema.Read(oArquivo, null);
            }
        }
    }
}
