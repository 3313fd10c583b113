// O papel do cliente COM (o ERP) e nada mais: cria Library.Nfe30, chama o método dado no
// primeiro argumento com os demais convertidos aos tipos dos parâmetros e mostra o retorno,
// Erro e Mensagem.
using System;
using System.Reflection;

namespace Cliente
{
    class Program
    {
        static void Main(string[] args)
        {
            Library.Nfe30 oNfe30 = new Library.Nfe30();
            MethodInfo oMetodo = typeof(Library.Nfe30).GetMethod(args[0]);
            ParameterInfo[] vParametros = oMetodo.GetParameters();
            object[] vArgumentos = new object[vParametros.Length];
            for (int i = 0; i < vParametros.Length; i++)
            {
                vArgumentos[i] = Convert.ChangeType(args[i + 1], vParametros[i].ParameterType);
            }
            Console.WriteLine("Retorno: {0}", oMetodo.Invoke(oNfe30, vArgumentos));
            Console.WriteLine("Erro: {0}", oNfe30.Erro);
            Console.WriteLine("Mensagem: {0}", oNfe30.Mensagem);
        }
    }
}
