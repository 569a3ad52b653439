/*
 * Runs each CAValidacaoPreRequisitos custom action against a fresh Session and an emptied Mono
 * registry, then checks for Success and reads the properties the action left behind. Before each
 * action runs, helpers write the registry values and servicing package keys it reads.
 */
using System;
using System.IO;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using Xunit;
using CA = CAValidacaoPreRequisitos.CAValidacaoPreRequisitos;

// Os testes dividem o registro do Mono e a pasta temporária: um de cada vez.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class CAValidacaoPreRequisitosTests
    {
        private const string WinNT = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private const string Pacotes = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\Packages";

        /// <summary>
        /// xUnit builds a new instance for every test, so this wipe of HKLM\SOFTWARE runs before
        /// each one; the false argument stops it from throwing when the key is already missing.
        /// </summary>
        public CAValidacaoPreRequisitosTests()
        {
            // O comando de teste do README aponta MONO_REGISTRY_PATH para uma pasta nova:
            // sem ele, o teste apagaria chaves do registro da máquina.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH")))
                throw new InvalidOperationException("MONO_REGISTRY_PATH não definido: use o comando de teste do README");
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE", false);
        }

        private static void Valor(string chave, string nome, string valor)
        {
            using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(chave))
                rk.SetValue(nome, valor);
        }

        private static void Pacote(string kb)
        {
            // Creates an empty package key whose name embeds the KB, and closes it at once because
            // no values are written.
            Registry.LocalMachine.CreateSubKey(Pacotes + @"\Package_for_" + kb + "~31bf3856ad364e35~amd64~~6.1.1.0").Close();
        }

        /// <summary>
        /// A property the action never wrote comes back as "" from Session, so a written "0" can be
        /// told apart from nothing written.
        /// </summary>
        private static string Executa(Func<Session, ActionResult> acao, string propriedade)
        {
            Session session = new Session();
            Assert.Equal(ActionResult.Success, acao(session));
            return session[propriedade];
        }

        // Cada ramo pede o seu KB: o do outro ramo não basta.
        [Theory]
        [InlineData("Windows 7 Professional", "KB4054519", "KB4054518")]
        [InlineData("Windows Server 2012 R2 Standard", "KB4054518", "KB4054519")]
        public void ValidaUpdateWin_PedeOKBDoRamo(string produto, string kbOutroRamo, string kbDoRamo)
        {
            Valor(WinNT, "ProductName", produto);
            Pacote(kbOutroRamo);
            // The registry keeps its state within one case, so the first run sees only the other
            // branch's KB and must give "0"; the same action must then give "1" once the branch's
            // own KB is added.
            Assert.Equal("0", Executa(CA.ValidaUpdateWin, "ValidaUpdateWin"));

            Pacote(kbDoRamo);
            Assert.Equal("1", Executa(CA.ValidaUpdateWin, "ValidaUpdateWin"));
        }

        [Fact]
        public void ValidaUpdateWin_Server2022PeloBuild_NaoPedeUpdate()
        {
            Valor(WinNT, "ProductName", "Windows Server 2022 Standard");
            // No package key is created here, so the "1" must come from the product name and build
            // 20348 alone.
            Valor(WinNT, "CurrentBuildNumber", "20348");
            Assert.Equal("1", Executa(CA.ValidaUpdateWin, "ValidaUpdateWin"));
        }

        [Fact]
        public void FeaturesInstalled_AchaDisplayNameEmOutraCaixa()
        {
            Valor(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{CR}", "DisplayName",
                "sap crystal reports runtime engine for .net framework (32-bit)");
            Session session = new Session();
            Assert.Equal(ActionResult.Success, CA.FeaturesInstalled(session));
            // The "0" values show that the action writes the other properties itself, because an
            // unset property would read as "".
            Assert.Equal("1", session["CRYSTALDOTNET"]);
            Assert.Equal("0", session["CRYSTALXI"]);
            Assert.Equal("0", session["SIMULABARCODE"]);
        }

        [Fact]
        public void ValidaServicePack_DevolveOServicePackDoSistema()
        {
            Assert.Equal(Environment.OSVersion.ServicePack, Executa(CA.ValidaServicePack, "ServicePack"));
        }

        [Fact]
        public void ConfigPermissionDirectory_SemUsuario_NaoConcedeNada()
        {
            Session session = new Session();
            // APPDIR is a new GUID path under the temp folder that is never created, and USER_NAME
            // is only whitespace; the test checks only that the result is Success.
            session["APPDIR"] = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            session["USER_NAME"] = "  ";
            Assert.Equal(ActionResult.Success, CA.ConfigPermissionDirectory(session));
        }

        [Fact]
        public void SelecionarPastaExe_SemPastaEscolhida_MantemINI_PATHEXE()
        {
            Session session = new Session();
            // The preset value, trailing backslash included, must come back unchanged.
            session["INI_PATHEXE"] = @"C:\Programa\";
            Assert.Equal(ActionResult.Success, CA.SelecionarPastaExe(session));
            Assert.Equal(@"C:\Programa\", session["INI_PATHEXE"]);
        }
    }
}
