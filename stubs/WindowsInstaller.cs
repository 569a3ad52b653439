// Stand-in for the Windows Installer host (msiexec) as the custom actions see it through DTF's
// Microsoft.Deployment.WindowsInstaller: the Session that msiexec hands each [CustomAction],
// ActionResult and CustomActionAttribute, with only the members the actions use. The real
// assembly only wraps msi.dll, which no machine here has. Properties and Log messages are
// written to standard output, the way an msiexec log shows them.
using System;
using System.Collections.Generic;

namespace Microsoft.Deployment.WindowsInstaller
{
    public enum ActionResult
    {
        Success
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CustomActionAttribute : Attribute
    {
    }

    public class Session
    {
        private readonly Dictionary<string, string> propriedades = new Dictionary<string, string>();

        // Como no Windows Installer, uma propriedade nunca definida vale "".
        public string this[string property]
        {
            get
            {
                string valor;
                return propriedades.TryGetValue(property, out valor) ? valor : "";
            }
            set
            {
                propriedades[property] = value ?? "";
                Console.WriteLine("PROPERTY CHANGE: " + property + " = '" + propriedades[property] + "'");
            }
        }

        public void Log(string msg)
        {
            Console.WriteLine(msg);
        }
    }
}
