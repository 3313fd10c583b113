/*
 * Checks that Validar returns 1 for a missing file, with "não encontrado" in Erro, and for XML
 * whose root element it does not recognize, with that root named in Erro.
 */
using System.IO;
using Xunit;

namespace Library.Tests
{
    public class ValidacaoTests
    {
        public ValidacaoTests()
        {
            Ambiente.Preparar();
        }

        [Fact]
        public void ArquivoAusenteOuDeRaizDesconhecidaNaoEValidado()
        {
            Nfe30 oNfe = new Nfe30();

            Assert.Equal(1, oNfe.Validar("nao-existe.xml"));
            Assert.Contains("não encontrado", oNfe.Erro);

            File.WriteAllText("outro.xml", "<outro/>");
            Assert.Equal(1, oNfe.Validar("outro.xml"));
            Assert.Contains("<outro>", oNfe.Erro);
        }
    }
}
