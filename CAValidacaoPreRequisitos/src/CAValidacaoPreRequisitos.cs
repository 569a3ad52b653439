/*
 * Supplies the custom actions of a Windows Installer package that check installation prerequisites
 * and prepare the application folder. The actions read their inputs from session properties and
 * write their results back as "1"/"0" flags or paths, so the installer's own conditions decide
 * what happens next. The update check combines an OS classification from the registry, a scan of
 * servicing package names and the Windows Update history. The folder actions grant access rules
 * down a directory tree, or open the shell folder picker on its own STA thread. Every action
 * returns Success, so none of these checks stops the installation by itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using WUApiLib;
using System.Linq;
using System.Net;
using System.Collections;

namespace CAValidacaoPreRequisitos
{
    public partial class CAValidacaoPreRequisitos
    {
        #region Variáveis e Imports

        /// <summary>
        /// Several members share the same kernel version (all 10.0 entries, for example), so
        /// GetVersaoWindows tells them apart by product name, installation type and build number
        /// rather than by the version number.
        /// </summary>
        enum VersaoWindows
        {
            vwNaoIdentificado,
            vwWindows2000,     // 5.0
            vwWindowsXP,       // 5.1
            vwServer2003,      // 5.2
            vwWindowsXP64,     // 5.2
            vwWindowsVista,    // 6.0
            vwWindows7,        // 6.1
            vwServer2008,      // 6.1
            vwWindows8,        // 6.2
            vwWindows81,       // 6.3
            vwServer2012,      // 6.3
            vwWindows10,       // 10.0
            vwServer2016,      // 10.0
            vwServer2019,      // 10.0
            vwWindows11,       // 10.0
            vwServer2022,      // 10.0
            vwServer2025       // 10.0
        }

        /// <summary>
        /// Gives the handle used as the folder dialog's owner, so the picker opens in front of the
        /// installer window that currently has focus.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        // IFileOpenDialog - API moderna do Vista/7/8/10/11
        private const uint FOS_PICKFOLDERS = 0x00000020;
        /// <summary>
        /// These flags are ORed onto the dialog's existing options: folders only, file-system paths
        /// only, and the chosen path must exist.
        /// </summary>
        private const uint FOS_FORCEFILESYSTEM = 0x00000040;
        private const uint FOS_PATHMUSTEXIST = 0x00000800;
        private const uint SIGDN_FILESYSPATH = 0x80058000;

        /// <summary>
        /// With PreserveSig=false a failing HRESULT is raised as an exception instead of being
        /// returned, which is why the call site wraps it in try/catch.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void SHCreateItemFromParsingName(
            [MarshalAs(UnmanagedType.LPWStr)] string pszPath,
            IntPtr pbc,
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            [MarshalAs(UnmanagedType.Interface)] out object ppv);

        /// <summary>
        /// COM calls go through the vtable in declaration order, so these methods must stay in this
        /// exact order and count even though most are never called; removing or reordering any one
        /// sends later calls to the wrong slot.
        /// </summary>
        [ComImport]
        [Guid("d57c7288-d4ad-4768-be02-9d969532d960")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IFileOpenDialog
        {
            /// <summary>
            /// PreserveSig keeps Show's HRESULT as a return value, so a cancelled dialog comes back
            /// as a non-zero code instead of an exception.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            uint Show([In] IntPtr parent);
            void SetFileTypes(uint cFileTypes, IntPtr rgFilterSpec);
            void SetFileTypeIndex(uint iFileType);
            void GetFileTypeIndex(out uint piFileType);
            void Advise(IntPtr pfde, out uint pdwCookie);
            void Unadvise(uint dwCookie);
            void SetOptions(uint fos);
            void GetOptions(out uint pfos);
            void SetDefaultFolder(IShellItem psi);
            void SetFolder(IShellItem psi);
            void GetFolder(out IShellItem ppsi);
            void GetCurrentSelection(out IShellItem ppsi);
            void SetFileName([MarshalAs(UnmanagedType.LPWStr)] string pszName);
            void GetFileName([MarshalAs(UnmanagedType.LPWStr)] out string pszName);
            void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string pszTitle);
            void SetOkButtonLabel([MarshalAs(UnmanagedType.LPWStr)] string pszText);
            void SetFileNameLabel([MarshalAs(UnmanagedType.LPWStr)] string pszLabel);
            void GetResult(out IShellItem ppsi);
            void AddPlace(IShellItem psi, int fdap);
            void SetDefaultExtension([MarshalAs(UnmanagedType.LPWStr)] string pszDefaultExtension);
            void Close(int hr);
            void SetClientGuid(ref Guid guid);
            void ClearClientData();
            void SetFilter(IntPtr pFilter);
            void GetResults(out IntPtr ppenum);
            void GetSelectedItems(out IntPtr ppsai);
        }

        /// <summary>
        /// `new` on this ComImport class creates the COM object for the GUID given here; it is only
        /// ever used through the IFileOpenDialog cast.
        /// </summary>
        [ComImport]
        [Guid("DC1C5A9C-E88A-4dde-A5A1-60F82A20AEF7")]
        private class FileOpenDialog
        {
        }

        /// <summary>
        /// As with IFileOpenDialog, member order mirrors the vtable; only GetDisplayName is called,
        /// but the methods before it must stay to keep its slot.
        /// </summary>
        [ComImport]
        [Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellItem
        {
            void BindToHandler(IntPtr pbc, ref Guid bhid, ref Guid riid, out IntPtr ppv);
            void GetParent(out IShellItem ppsi);
            void GetDisplayName(uint sigdnName, [MarshalAs(UnmanagedType.LPWStr)] out string ppszName);
            void GetAttributes(uint sfgaoMask, out uint psfgaoAttribs);
            void Compare(IShellItem psi, uint hint, out int piOrder);
        }

        /// <summary>
        /// Returns the chosen folder path, or null when the user cancels; other COM failures
        /// surface as exceptions to the caller. It must run on an STA thread, which
        /// SelecionarPastaExe arranges.
        /// </summary>
        private static string BrowseForFolderModern(IntPtr owner, string titulo, string pastaInicial)
        {
            IFileOpenDialog dlg = (IFileOpenDialog)new FileOpenDialog();
            try
            {
                uint opts;
                dlg.GetOptions(out opts);
                // Reading the options first and ORing onto them keeps the dialog's default flags
                // and adds folder picking.
                dlg.SetOptions(opts | FOS_PICKFOLDERS | FOS_FORCEFILESYSTEM | FOS_PATHMUSTEXIST);

                if (!string.IsNullOrEmpty(titulo))
                    dlg.SetTitle(titulo);

                // The starting folder is only set when it exists on disk; otherwise the dialog
                // opens at its default location.
                if (!string.IsNullOrEmpty(pastaInicial) && Directory.Exists(pastaInicial))
                {
                    try
                    {
                        object shellItem;
                        SHCreateItemFromParsingName(pastaInicial, IntPtr.Zero, typeof(IShellItem).GUID, out shellItem);
                        if (shellItem != null)
                            dlg.SetFolder((IShellItem)shellItem);
                    }
                    catch { /* pasta inválida: ignora e segue sem pasta inicial */ }
                }

                // Any non-zero HRESULT, cancellation included, is treated as "no selection".
                uint hr = dlg.Show(owner);
                if (hr != 0)
                    return null; // cancelado pelo usuário (HRESULT_FROM_WIN32(ERROR_CANCELLED))

                IShellItem result;
                dlg.GetResult(out result);

                string caminho;
                // SIGDN_FILESYSPATH asks for a plain file-system path; FOS_FORCEFILESYSTEM has
                // already kept virtual shell locations from being chosen.
                result.GetDisplayName(SIGDN_FILESYSPATH, out caminho);
                return caminho;
            }
            finally
            {
                // Releases the COM object as soon as the dialog is done, on the same STA thread
                // that created it, instead of waiting for finalization.
                if (dlg != null)
                    Marshal.ReleaseComObject(dlg);
            }
        }

        #endregion
        /// <summary>
        /// Sets ValidaUpdateWin to "0" only on Windows 7 / Server 2008 and 8.1 / Server 2012
        /// machines that have neither of the listed servicing packages and whose last successful
        /// update is no later than the fixed cutoff; every other OS is reported as "1".
        /// </summary>
        [CustomAction]
        public static ActionResult ValidaUpdateWin(Session session)
        {
            bool validInstall = true;
            VersaoWindows ver = GetVersaoWindows();
            if (ver == VersaoWindows.vwWindows7 || ver == VersaoWindows.vwServer2008)
            {
                   // Both package checks must fail before the update history is queried, so the
                   // slower Windows Update query only runs when needed.
                   // GetLastSuccessfulUpdateTime returns a minimal sentinel on failure, and that
                   // sentinel is always below the cutoff, so a failed query ends as "0".
                   if (!UpdateWindowsInstalado("Package_1223") &&
                       !UpdateWindowsInstalado("KB4054518"))
                       if (GetLastSuccessfulUpdateTime() <= DateTime.Parse("2017-12-08 00:00:00"))
                           validInstall = false;
            }
            else if (ver == VersaoWindows.vwWindows81 || ver == VersaoWindows.vwServer2012)
            {
                    if (!UpdateWindowsInstalado("Package_1223")  &&
                       !UpdateWindowsInstalado("KB4054519"))
                       if (GetLastSuccessfulUpdateTime() <= DateTime.Parse("2017-12-08 00:00:00"))
                           validInstall = false;
             }
             // The action always returns Success; the installer must test the ValidaUpdateWin
             // property to block or warn.
             if (validInstall)
                session["ValidaUpdateWin"] = "1";
            else
                session["ValidaUpdateWin"] = "0";

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult ValidaServicePack(Session session)
        {   
             // Copies the service pack string as reported by the runtime; on systems without a
             // service pack this is typically empty, which installer conditions treat as false.
             session["ServicePack"] = Environment.OSVersion.ServicePack;
             return ActionResult.Success;
          }

        #region cacFeaturesInstalled
        
        /// <summary>
        /// Publishes one "1"/"0" property per product, each found by a case-insensitive substring
        /// match on uninstall entries' DisplayName, so a longer display name containing the search
        /// text also counts as installed.
        /// </summary>
        [CustomAction]
        public static ActionResult FeaturesInstalled(Session session)
        {
            if (ProgramaInstaladoWindows("RUNTIMECRXI_R2"))
                 session["CRYSTALXI"] = "1";
            else
                 session["CRYSTALXI"] = "0";

              if (ProgramaInstaladoWindows("SAP CRYSTAL REPORTS RUNTIME ENGINE FOR .NET FRAMEWORK (32-BIT)"))
                 session["CRYSTALDOTNET"] = "1";
            else
                 session["CRYSTALDOTNET"] = "0";

               if (ProgramaInstaladoWindows("SIMULABARCODE"))
                  session["SIMULABARCODE"] = "1";
               else
                  session["SIMULABARCODE"] = "0";

            return ActionResult.Success;
        }

        #endregion
  
        #region cacConfigDirPermissoes
        
        /// <summary>
        /// APPDIR is the folder to grant rights on, and DOMAIN_NAME and USER_NAME are joined as
        /// DOMAIN\USER; with EVERYONE set to "1" the directory rules go to the Everyone group
        /// instead.
        /// </summary>
        [CustomAction]
        public static ActionResult ConfigPermissionDirectory(Session session)
        {
            string appDir = session["APPDIR"];
            string DomainName = session["DOMAIN_NAME"];
            string UserName = session["USER_NAME"];
            bool everyone = (session["EVERYONE"] == "1");
               
            // A blank user name skips the whole grant, even when EVERYONE is set, because the
            // account string is required further down for the file rules.
            if (UserName.Trim() != "")
            {
                AddDirectorySecurity(appDir, DomainName + @"\" + UserName, FileSystemRights.FullControl, AccessControlType.Allow, everyone);
            }

            return ActionResult.Success;
        }
        
        #endregion

        #region cacSelecionarPastaExe
        
        /// <summary>
        /// Opens the folder picker starting at INI_PATHEXE and, on a selection, stores the path
        /// back with a trailing backslash; cancelling or any error leaves the property unchanged.
        /// </summary>
        [CustomAction]
        public static ActionResult SelecionarPastaExe(Session session)
        {
            try
            {            
                string idioma = session["INI_IDIOMA"];
                string pathAtual = session["INI_PATHEXE"];
                string titulo = (idioma == "Espanhol")
                    ? "Seleccione la carpeta de los ejecutables (DLLs de origen)"
                    : "Selecione a pasta dos executaveis (DLLs de origem)";
                // Taken on the custom action thread, before the worker thread starts, so the owner
                // is the window in focus when the action runs.
                IntPtr owner = GetForegroundWindow();

                string escolhido = null;
                // The shell dialog is an apartment-threaded COM object, so it runs on a dedicated
                // STA thread; Join blocks until the dialog closes, which makes the action
                // synchronous.
                Thread t = new Thread(() =>
                {
                    try
                    {
                        escolhido = BrowseForFolderModern(owner, titulo, pathAtual);
                    }
                    catch
                    {
                        // Exceptions on the worker thread would otherwise go unhandled and end the
                        // process; here they become "no selection".
                        escolhido = null;
                    }
                });
                t.SetApartmentState(ApartmentState.STA);
                t.Start();
                t.Join();

                if (!string.IsNullOrEmpty(escolhido))
                {
                    // The trailing backslash is added so that later code can append file names
                    // straight onto the stored path, e.g. C:\App becomes C:\App\.
                    if (!escolhido.EndsWith("\\"))
                        escolhido += "\\";
                    session["INI_PATHEXE"] = escolhido;
                }
            }
            catch (Exception e)
            {
                session.Log("SelecionarPastaExe: " + e.Message);
            }

            return ActionResult.Success;
        }
        #endregion

        #region AddDirectorySecurity

        // Cria regra de acesso em todos
        public static void AddDirectorySecurity(string DirName, string Account,
                FileSystemRights Rights, AccessControlType ControlType, bool todos_users)
        {
            // Adds the rule to the directory with container and object inheritance, then also
            // writes explicit rules onto each file and recurses into each subdirectory, so every
            // item in the tree receives a rule directly.
            DirectoryInfo dInfo = new DirectoryInfo(DirName);
            DirectorySecurity dSecurity = dInfo.GetAccessControl();
            if (todos_users)
            {
                // WorldSid is the well-known Everyone group; building it from the SID avoids
                // depending on the group's localized name.
                SecurityIdentifier everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                dSecurity.AddAccessRule(new FileSystemAccessRule(everyone,
                                                                Rights,
                                                                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                                                PropagationFlags.None,
                                                                ControlType));
            }
            else
            {
                dSecurity.AddAccessRule(new FileSystemAccessRule(Account,
                                                                Rights,
                                                                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                                                PropagationFlags.None,
                                                                ControlType));
            }
            // Nothing is written until SetAccessControl; AddAccessRule only changes the in-memory
            // copy.
            dInfo.SetAccessControl(dSecurity);

            //aplica permissao aos arquivos
            foreach (string f in Directory.GetFiles(DirName))
            {
                FileSecurity security = File.GetAccessControl(f);
                security.AddAccessRule(new FileSystemAccessRule(Account, Rights, ControlType));
                File.SetAccessControl(f, security);
            }

            //aplica as permissoes as subpastas
            foreach (string d in Directory.GetDirectories(DirName))
            {
                // Recursion follows the directory tree, so each level repeats the directory rule,
                // the file rules and the descent into its children.
                AddDirectorySecurity(d, Account, Rights, ControlType, todos_users);
            };
        }
        #endregion

        #region Funções Específicas Windows
        
        /// <summary>
        /// Reads the classification from the registry, not from Environment.OSVersion; the order of
        /// the checks matters. Example: ProductName "Windows Server 2019 Datacenter" with build
        /// 17763 is a server, matches none of the named 2003/2008/2012 cases, and reaches the build
        /// test, where 17763 &gt;= 17763 gives vwServer2019.
        /// </summary>
        private static VersaoWindows GetVersaoWindows()
        {
            using (RegistryKey rkWinVer = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                if (rkWinVer == null)
                    return VersaoWindows.vwNaoIdentificado;

                // A missing ProductName becomes an empty string, so the Contains checks below
                // simply fail instead of throwing.
                string productName = (rkWinVer.GetValue("ProductName") ?? "").ToString();
                string pn = productName.ToUpper();

                int buildNumber = 0;
                // CurrentBuild is used when CurrentBuildNumber is absent; a value that does not
                // parse leaves buildNumber at 0, so only the product-name fallbacks can match.
                object buildObj = rkWinVer.GetValue("CurrentBuildNumber") ?? rkWinVer.GetValue("CurrentBuild");
                if (buildObj != null)
                    int.TryParse(buildObj.ToString(), out buildNumber);

                // Server vs Workstation (pelo ProductName ou pelo InstallationType)
                bool isServer = pn.Contains("SERVER") ||
                                string.Equals((rkWinVer.GetValue("InstallationType") ?? "").ToString(), "Server", StringComparison.OrdinalIgnoreCase);

                // Desktop
                if (productName.Contains("2000"))          return VersaoWindows.vwWindows2000;
                // The XP64 test must come before plain XP, since any 64-bit XP name also contains
                // "XP".
                if (pn.Contains("XP") && productName.Contains("64")) return VersaoWindows.vwWindowsXP64;
                if (pn.Contains("XP"))                     return VersaoWindows.vwWindowsXP;
                if (pn.Contains("VISTA"))                  return VersaoWindows.vwWindowsVista;
                // Server até 2012
                if (isServer && productName.Contains("2003")) return VersaoWindows.vwServer2003;
                if (isServer && productName.Contains("2008")) return VersaoWindows.vwServer2008;
                if (isServer && productName.Contains("2012")) return VersaoWindows.vwServer2012;
                // "8.1" is tested before "7" and "8" because "Windows 8.1" also contains "8"; a
                // client name with neither digit falls through to the build tests.
                if (!isServer && productName.Contains("8.1")) return VersaoWindows.vwWindows81;
                if (!isServer && productName.Contains("7"))   return VersaoWindows.vwWindows7;
                if (!isServer && productName.Contains("8"))   return VersaoWindows.vwWindows8;

                // Server 2016/2019/2022/2025 (build number primeiro; nome do produto como fallback)
                if (isServer)
                {
                    // Tests run from the highest build down, so each threshold only catches builds
                    // below the one above it; e.g. build 20348 fails 26100 and matches 20348 as
                    // Server 2022.
                    if (buildNumber >= 26100) return VersaoWindows.vwServer2025;  // 26100 = Server 2025 RTM
                    if (buildNumber >= 20348) return VersaoWindows.vwServer2022;  // 20348 = Server 2022 RTM
                    if (buildNumber >= 17763) return VersaoWindows.vwServer2019;  // 17763 = Server 2019 RTM
                    if (buildNumber >= 14393) return VersaoWindows.vwServer2016;  // 14393 = Server 2016 RTM

                    if (productName.Contains("2025"))      return VersaoWindows.vwServer2025;
                    if (productName.Contains("2022"))      return VersaoWindows.vwServer2022;
                    if (productName.Contains("2019"))      return VersaoWindows.vwServer2019;
                    if (productName.Contains("2016"))      return VersaoWindows.vwServer2016;
                    return VersaoWindows.vwNaoIdentificado;
                }

                // Client (Win11 é identificado pelo CurrentBuildNumber)
                if (buildNumber >= 22000) return VersaoWindows.vwWindows11; // 22000 = Win11 RTM
                // Any client at build 10240 or above but below 22000 is Windows 10; a name
                // containing "10" also counts when the build is unknown.
                if (buildNumber >= 10240 || productName.Contains("10"))
                    return VersaoWindows.vwWindows10;

                return VersaoWindows.vwNaoIdentificado;
            }
        }

        /// <summary>
        /// Looks for a servicing package whose key name contains HotFix, case-insensitively, under
        /// both the native and the Wow6432Node branch, and stops once one matches.
        /// </summary>
        private static bool UpdateWindowsInstalado(string HotFix)
        {
              string[] ArrayRegistry = new String [2];
              ArrayRegistry[0] = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\Packages";
              ArrayRegistry[1] = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Component Based Servicing\Packages";

              bool lbAchouUpdate = false;

              for (int i = 0; i <= 1; i++)
              {
                  try
                  {
                      // The lbAchouUpdate guard skips the second branch once the first has found a
                      // match.
                      if (lbAchouUpdate == false)
                          using (RegistryKey rk = Registry.LocalMachine)
                          {
                              using (RegistryKey rkSoftware = rk.OpenSubKey(ArrayRegistry[i]))
                              {
                                  // If the branch is missing, OpenSubKey returns null and this
                                  // call throws; the empty catch turns that into "not found in
                                  // this branch" and the loop continues.
                                  string[] SubKeys = rkSoftware.GetSubKeyNames();
                                  foreach (string SubKeyName in SubKeys)
                                  {
                                      if (SubKeyName.ToUpper().Contains(HotFix.ToUpper()))
                                      {
                                          lbAchouUpdate = true;
                                          break;
                                      }
                                  }
                              }
                          }
                  }
                  catch (Exception)
                  {
                  }
              }
              return lbAchouUpdate; 
        }

        /// <summary>
        /// For each of the two uninstall paths, scans the machine-wide hive and then the current
        /// user's hive, matching ProgName as a case-insensitive substring of DisplayName.
        /// </summary>
        private static bool ProgramaInstaladoWindows(string ProgName)
        {
              string[] ArrayRegistry = new String [2];
              ArrayRegistry[0] = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
              ArrayRegistry[1] = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";

              bool lbAchouPrograma = false;

              for (int i = 0; i <= 1; i++)
              {
                  try
                  {
                      if (lbAchouPrograma == false)
                          using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(ArrayRegistry[i]))
                          {
                              string[] SubKeys = rk.GetSubKeyNames();
                              foreach (string SubKeyName in SubKeys)
                              {
                                  using (RegistryKey rkApp = rk.OpenSubKey(SubKeyName))
                                  {
                                      // Entries without DisplayName (updates and components often
                                      // lack one) are skipped rather than matched.
                                      object programName = rkApp.GetValue("DisplayName");
                                      if (programName != null)
                                          if (programName.ToString().ToUpper().Contains(ProgName.ToUpper()))
                                          {
                                              lbAchouPrograma = true;
                                              break;
                                          }
                                  }
                              }
                          }
                      // The current user's hive is scanned only if the machine-wide scan of this
                      // path found nothing.
                      if (lbAchouPrograma == false)
                          using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(ArrayRegistry[i]))
                          {
                              string[] SubKeys = rk.GetSubKeyNames();
                              foreach (string SubKeyName in SubKeys)
                              {
                                  using (RegistryKey rkApp = rk.OpenSubKey(SubKeyName))
                                  {
                                      object programName = rkApp.GetValue("DisplayName");
                                      if (programName != null)
                                          if (programName.ToString().ToUpper().Contains(ProgName.ToUpper()))
                                          {
                                              lbAchouPrograma = true;
                                              break;
                                          }
                                  }
                              }
                          }
                  }
                  catch (Exception)
                  {
                  }
              }
              // False means no match anywhere; errors while reading are swallowed, so a missing
              // key looks the same as a missing program.
              return lbAchouPrograma;
        }

        // Funções de Checagem de Update no Windows 
        public static IEnumerable<IUpdateHistoryEntry> GetAllUpdates(string machineName)
        {
            try
            {
                Type sessionType = Type.GetTypeFromProgID("Microsoft.Update.Session", machineName);
                UpdateSession updateSession = (UpdateSession)Activator.CreateInstance(sessionType);
                IUpdateSearcher Searcher = updateSession.CreateUpdateSearcher();
                int count = Searcher.GetTotalHistoryCount();
                IUpdateHistoryEntryCollection History = Searcher.QueryHistory(0, count);

                // Cast is lazy, so the COM collection is read each time the result is enumerated.
                return History.Cast<IUpdateHistoryEntry>();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the date of the latest history entry whose HResult is 0, or the minimal sentinel
        /// when there are none or when the query fails, so callers see no update and a failed query
        /// as the same value.
        /// </summary>
        public static DateTime GetLastSuccessfulUpdateTime()
        {
            try
            {
                DateTime dateReturn = DateTime.Parse("0001-01-01 00:00:01");
                IEnumerable<IUpdateHistoryEntry> Updates = GetAllUpdates(Dns.GetHostName());
                // The HResult == 0 filter keeps only entries without an error code. Sorting
                // ascending and taking Last gives the newest date; e.g. dates A < B < C with C
                // successful gives C.
                if (Updates.Where(u => u.HResult == 0).Count() > 0)
                  dateReturn = Updates.Where(u => u.HResult == 0).OrderBy(x => x.Date).Last().Date;
                return dateReturn;
            }
            catch
            {
                return DateTime.Parse("0001-01-01 00:00:01");
            }
        }

        #endregion
    
    }

}
