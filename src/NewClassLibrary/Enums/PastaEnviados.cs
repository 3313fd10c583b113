/*
 * Declares the sent-document folders by processing outcome, with explicit values, and the
 * web-service operations, which are numbered implicitly from zero in declared order.
 */
namespace NewClassLibrary.Enums
{
    public enum PastaEnviados
    { 
        EmProcessamento=0,
        Autorizados=1,
        Denegados=2
    }


       public enum Servicos
        {
	       EnvioLoteNfe,
           PedidoConsultaSituacaoNFe,
           PedidoConsultaStatusServicoNFe,

	       InutilizarNumerosNFe,
	       CancelarNFe,
           CorrigirNFe,
           ManifestarNFe,
           ConsultaEmitentes,
           DownLoadNfe
        }
}
