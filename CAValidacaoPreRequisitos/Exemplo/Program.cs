// Faz a parte do msiexec: cria uma Session, define as propriedades PROPRIEDADE=valor dadas,
// chama o [CustomAction] de nome igual ao primeiro argumento e mostra o ActionResult.
// Uso: mono CAValidacaoPreRequisitos.Exemplo.exe FeaturesInstalled [PROPRIEDADE=valor ...]
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Deployment.WindowsInstaller;

namespace CAValidacaoPreRequisitos.Exemplo
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            MethodInfo acao = args.Length == 0 ? null : typeof(CAValidacaoPreRequisitos).GetMethods()
                .FirstOrDefault(m => m.Name == args[0] && m.IsDefined(typeof(CustomActionAttribute)));
            if (acao == null)
            {
                Console.Error.WriteLine("Uso: CAValidacaoPreRequisitos.Exemplo <CustomAction> [PROPRIEDADE=valor ...]");
                return 2;
            }

            Session session = new Session();
            foreach (string par in args.Skip(1))
            {
                int igual = par.IndexOf('=');
                session[par.Substring(0, igual)] = par.Substring(igual + 1);
            }

            ActionResult resultado = (ActionResult)acao.Invoke(null, new object[] { session });
            Console.WriteLine(args[0] + ": " + resultado);
            return 0;
        }
    }
}
