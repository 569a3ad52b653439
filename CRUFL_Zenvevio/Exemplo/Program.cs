// Faz a parte do Crystal Reports: chama em IZenvevioUfl de um novo ZenvevioUfl a função de nome
// igual ao primeiro argumento, com os demais argumentos convertidos aos tipos dos parâmetros, e
// mostra o que ela devolve.
// Uso: mono CRUFL_Zenvevio.Exemplo.exe GerarQrCode "texto"
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace CRUFL_Zenvevio.Exemplo
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            MethodInfo funcao = args.Length == 0 ? null : typeof(IZenvevioUfl).GetMethods()
                .FirstOrDefault(m => m.Name == args[0] && m.GetParameters().Length == args.Length - 1);
            if (funcao == null)
            {
                Console.Error.WriteLine("Uso: CRUFL_Zenvevio.Exemplo <função> [argumentos ...]");
                return 2;
            }

            object[] parametros = funcao.GetParameters()
                .Select((p, i) => Convert.ChangeType(args[i + 1], p.ParameterType, CultureInfo.InvariantCulture))
                .ToArray();
            IZenvevioUfl ufl = new ZenvevioUfl();
            Console.WriteLine(funcao.Invoke(ufl, parametros));
            return 0;
        }
    }
}
