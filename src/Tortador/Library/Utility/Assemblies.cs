/*
 * Builds and caches one static list of assemblies for the application. It picks plug-in DLL file
 * names from static switches and configuration settings, then resolves each name against
 * assemblies already loaded in the app domain, by simple name through Assembly.Load, or from a
 * file beside the calling assembly. GetRegisteredAssemblies fills the list once, and later calls
 * return the same list, so the Load switches and AdditionalModules must be set before the first
 * call. RegisterAssembly(Assembly) can append to that same list at any time. A shared lock guards
 * the lazily computed product version.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Tortador.Library.Utility
{
    public class Assemblies
    {
        /// <summary>
        /// Passed as the class-name argument to Logger and LoggerError.
        /// </summary>
        private const string classname = "Assemblies";
        /// <summary>
        /// Created lazily by whichever method first needs it and shared by all callers. Entries are
        /// only appended, with no duplicate check, so registering the same assembly twice adds it
        /// twice.
        /// </summary>
        private static List<Assembly> registeredAssemblies;
        /// <summary>
        /// Set only at the end of GetRegisteredAssemblies. After that, the cached list is returned
        /// without rebuilding.
        /// </summary>
        private static bool defaultsLoaded = false;

        public delegate void LogAction(string classname, string methodname, string format, params object[] args);
        public delegate void LogActionError(string classname, string methodname, string message, Exception ex);

        /// <summary>
        /// Optional logging hooks; while either is null, the matching messages are not produced.
        /// </summary>
        public static LogActionError LoggerError = null;
        public static LogAction Logger = null;

        /// <summary>
        /// Extra file names appended after the built-in lists and resolved in the same way; null
        /// adds nothing.
        /// </summary>
        public static List<string> AdditionalModules { get; set; }

        public static bool LoadAllPolicies { get; set; }
        public static bool LoadConnections { get; set; }
        public static bool LoadCrmConnections { get; set; }
        public static bool LoadEcontrol { get; set; }
        public static bool LoadTaldetoUi { get; set; }
        public static bool LoadTestModules { get; set; }

        /// <summary>
        /// Every switch starts true, so a full set of names is listed unless the caller turns some
        /// off before the first GetRegisteredAssemblies call.
        /// </summary>
        static Assemblies()
        {
            LoadConnections = true;
            LoadCrmConnections = true;
            LoadAllPolicies = true;
            LoadEcontrol = true;
            LoadTaldetoUi = true;
            LoadTestModules = true;
        }

        private static void loadConnectionAssemblies(List<string> list)
        {
            list.Add("Tortador.Connections.dll");
            list.Add("Tortador.Connection.Microsoft.dll");
            list.Add("Tortador.Connection.Microsoft.Ews.dll");
            list.Add("Tortador.Connection.Ldap.dll");
            list.Add("Tortador.Connection.Csv.dll");
            list.Add("Tortador.Connection.Sql.dll");
            list.Add("Tortador.Connection.Smtp.dll");
        }

        private static void loadCrmConnectionAssemblies(List<string> list)
        {
            list.Add("Tortador.Connection.MsCrm.dll");
            list.Add("Tortador.Connection.SugarCrm.dll");
            list.Add("Tortador.Connection.InfoAtHand.dll");
            list.Add("Tortador.Connection.Salesforce.dll");
            list.Add("Tortador.Connection.SageCrm.dll");
            list.Add("Tortador.Connection.SharePoint.dll");
            list.Add("Tortador.Connection.GoldMine.dll");
            list.Add("Tortador.Connection.OracleOnDemand.dll");
            list.Add("Tortador.Connection.DbCrm.dll");
            list.Add("Tortador.Connection.SalesLogix.dll");
            list.Add("Tortador.Connection.NetSuite.dll");
            list.Add("Tortador.Connection.Nav.dll");
            list.Add("Tortador.Connection.Facebook.dll");
            list.Add("Tortador.Connection.Template.dll");
			list.Add("Tortador.Connection.Google2.dll");
            list.Add("Tortador.Connection.SapCrm.dll");
            list.Add("Tortador.Connection.Sdk.dll");
            list.Add("Tortador.Connection.MsCrm2011.dll");

            //Sugar 2
            if (ConfigurationHelper.AppSetting("SugarCrm2Connection.Enabled", false))
            {
                list.Add("Tortador.Connection.SugarCrm2.dll");
                list.Add("Tortador.Taldeto.Sdk.Sugar.dll");
            }
            // These four names are listed whenever CRM connections are enabled, whatever the
            // optional settings around them say.
            list.Add("Tortador.Taldeto.Sdk.Domino.dll");
            list.Add("Tortador.Connection.Domino.dll");
            list.Add("Tortador.Taldeto.Sdk.Ews.FreeBusy.dll");
            list.Add("Tortador.Connection.SapC4c.dll");

            //Oracle Cloud
            if (ConfigurationHelper.AppSetting("OracleFusionConnection.Enabled", false))
            {
                list.Add("Tortador.Taldeto.Sdk.OracleFusion.dll");
                list.Add("Tortador.Connection.OracleFusion.dll");
            }

            // GroupWise
            if (ConfigurationHelper.AppSetting("GwSdkConnection.Enabled", false))
            {
                list.Add("Tortador.Taldeto.Sdk.GroupWise.dll");
                list.Add("Tortador.Connection.GwSdk.dll");
            }
        }
        
        private static void loadTaldeto(List<string> list)
        {
            list.Add("Tortador.Ui.dll");
            list.Add("Tortador.Taldeto.Ui.dll");
            list.Add("Tortador.Taldeto.SelfUpdater.dll");
        }

        private static void loadTaldetoModules(List<string> list)
        {
            list.Add("Tortador.Connection.Novell.dll");
            list.Add("Tortador.Connection.MA.dll");

            list.Add("Tortador.Taldeto.Modules.dll");
            list.Add("Tortador.Taldeto.Modules.Applications.dll");
            list.Add("Tortador.Taldeto.Modules.CommonPolicies.dll");
            list.Add("Tortador.Taldeto.Modules.Crm.dll");
            list.Add("Tortador.Taldeto.Modules.Policies.dll");
            list.Add("Tortador.Taldeto.Modules.Reports.dll");
            list.Add("Tortador.Taldeto.Modules.Identity.dll");
            list.Add("Tortador.Taldeto.Modules.CrmEx.dll");
            list.Add("Tortador.Taldeto.Modules.AntiSpam.dll");
        }

        /// <summary>
        /// Used instead of loadTaldetoModules when LoadAllPolicies is false, so the base module is
        /// always listed.
        /// </summary>
        private static void loadBaseModuleOnly(List<string> list)
        {
            //Load only simplified base module
            list.Add("Tortador.Taldeto.Modules.dll");
        }

        /// <summary>
        /// Taldeto.Modules.dll is listed here as well, unless a policy branch has listed it already,
        /// so the assembly is added to the result once.
        /// </summary>
        private static void loadEcontrol(List<string> list)
        {
			if (!list.Contains("Tortador.Taldeto.Modules.dll"))
				list.Add("Tortador.Taldeto.Modules.dll");
			list.Add("Tortador.Econtrol.Web.dll");
			list.Add("Tortador.Econtrol.Library.dll");
			list.Add("Tortador.Econtrol.Policies.dll");
			list.Add("Tortador.Econtrol.Tasks.MA.dll");
        }

        public static List<Assembly> GetRegisteredAssemblies()
        {
            // Returns the cached list even if RegisterAssembly(Assembly) has appended to it since,
            // and does not re-read switches changed after the first call.
            if (defaultsLoaded)
            {
                return registeredAssemblies;
            }

            // The list may already exist because a register method ran first; those entries are
            // kept, and the new ones are appended after them.
            if (registeredAssemblies == null)
            {
                registeredAssemblies = new List<Assembly>();
            }

            // The probe directory is that of the assembly that called this method, taken from its
            // CodeBase URI and converted to a local path.
            var assemblyBase = Path.GetDirectoryName(new Uri(Assembly.GetCallingAssembly().CodeBase).LocalPath);

            var assemblies = new List<string>();

            if (LoadConnections)
            {
                loadConnectionAssemblies(assemblies);
            }

            if (LoadCrmConnections)
            {
                loadCrmConnectionAssemblies(assemblies);
            }

            if (LoadTaldetoUi)
            {
                loadTaldeto(assemblies);
            }

            // Exactly one branch runs, so Tortador.Taldeto.Modules.dll is always in the list
            // before loadEcontrol checks for it. For example, with LoadAllPolicies and
            // LoadEcontrol both true, it is still listed once.
            if (LoadAllPolicies)
            {
                loadTaldetoModules(assemblies);
            }
            else
            {
                loadBaseModuleOnly(assemblies);
            }


			if (LoadEcontrol)
			{
				loadEcontrol(assemblies);
			}

            if (AdditionalModules != null)
            {
                // Added as given, with no duplicate check. A name that repeats a built-in one is
                // matched against the app domain again and registered a second time.
                assemblies.AddRange(AdditionalModules);
            }

            var paths = new List<string>();
            // This is the only probe folder. Combined with assemblyBase it gives e.g.
            // "<base>\.\Tortador.Ui.dll", which GetFullPath normalises.
            paths.Add("." + Path.DirectorySeparatorChar);

            // For each name, resolution goes in this order: an assembly already in the app domain,
            // then Assembly.Load by simple name, then a file under the probe directory. The first
            // success ends the search for that name.
            foreach (var assemblyName in assemblies)
            {
                var found = false;
                // The snapshot is taken again for each name, so an assembly loaded while resolving
                // an earlier name is found here rather than loaded again.
                var loadedAssemblies = new List<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
                foreach (var assembly in loadedAssemblies)
                {
                    // Case-insensitive match on the file name, e.g. "tortador.ui.dll" matches
                    // Tortador.Ui.dll.
                    if (string.Compare(assembly.ManifestModule.Name, assemblyName, true) == 0)
                    {
                        registeredAssemblies.Add(assembly);
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    foreach (var path in paths)
                    {
                        // The extension is stripped for Assembly.Load; "Tortador.Ui.dll" becomes
                        // "Tortador.Ui". With the single probe folder, this is tried once per
                        // name.
                        if (RegisterAssemblyPartial(Path.GetFileNameWithoutExtension(assemblyName)))
                        {
                            break;
                        }
                        var fullname = path + assemblyName;

                        // If both attempts fail, the name is skipped. Nothing is logged unless
                        // loading an existing file throws.
                        if (RegisterAssembly(assemblyBase, fullname))
                        {
                            break;
                        }
                    }
                }
            }
            // The count includes any entries registered before this call.
            if (Logger != null)
            {
                Logger(classname, "RegisteredAssemblies", "Loaded Assembly Count: " + registeredAssemblies.Count);
            }
            // Set even when some names were not found, so later calls do not retry them.
            defaultsLoaded = true;
            return registeredAssemblies;
        }

        [DebuggerStepThrough]
        [DebuggerHidden]
        [DebuggerNonUserCode]
        public static void RegisterAssembly(Assembly assembly)
        {
            // The assembly is registered by loading it again from its CodeBase file path. The
            // success flag is discarded, so a missing file goes unreported to the caller.
            RegisterAssemblyFromFile(new Uri(assembly.CodeBase).LocalPath);
        }

        [DebuggerHidden]
        [DebuggerStepThrough]
        [DebuggerNonUserCode]
        private static bool RegisterAssembly(string assemblyBase, string assemblyName)
        {
            // For example, base "C:\app" and name ".\Tortador.Ui.dll" combine to
            // "C:\app\.\Tortador.Ui.dll", which GetFullPath reduces to "C:\app\Tortador.Ui.dll".
            var assemblyPath = Path.GetFullPath(Path.Combine(assemblyBase, assemblyName));

            return RegisterAssemblyFromFile(assemblyPath);
        }

        [DebuggerNonUserCode]
        [DebuggerStepThrough]
        [DebuggerHidden]
        private static bool RegisterAssemblyPartial(string assemblyName)
        {
            if (registeredAssemblies == null)
            {
                registeredAssemblies = new List<Assembly>();
            }
            Assembly assembly = null;
            try
            {
                // Assembly.Load uses the runtime's normal probing for the simple name. Any
                // exception, not only a missing file, is swallowed, and false is returned without
                // logging.
                assembly = Assembly.Load(assemblyName);
                registeredAssemblies.Add(assembly);
                return true;
            }
            catch (FileNotFoundException)
            {
            }
            catch (Exception) { }
            return false;
        }

        private static bool RegisterAssemblyFromFile(string assemblyFile)
        {

            if (registeredAssemblies == null)
            {
                registeredAssemblies = new List<Assembly>();
            }

            // A missing file returns false silently; only exceptions from LoadFile reach
            // LoggerError.
            if (File.Exists(assemblyFile))
            {
                Assembly assembly = null;
                try
                {
                    // LoadFile loads from this exact path, independently of any assembly with the
                    // same identity loaded from elsewhere.
                    assembly = Assembly.LoadFile(assemblyFile);
                    registeredAssemblies.Add(assembly);
                    
                    return true;
                }
                catch (Exception ex)
                {
                    if (LoggerError != null)
                    { 
                        LoggerError(classname, MethodBase.GetCurrentMethod().Name, ex.Message, ex);
                    }
                }
            }
            return false;
        }

        public enum RuntimeTypes
        {
            NET,
            MONO
        }

        private static RuntimeTypes? runtimeType;
        public static RuntimeTypes RuntimeType
        {
            get
            {
                // Detected by whether the type Mono.Runtime can be found, then cached. No lock is
                // taken, but every thread computes the same value.
                if (!runtimeType.HasValue || runtimeType == null)
                {
                    runtimeType = Type.GetType("Mono.Runtime") != null ? RuntimeTypes.MONO : RuntimeTypes.NET;
                }
                return runtimeType.Value;
            }
        }

        private static object staticLock = new object();

        private static string _productVersion;
        public static string ProductVersion
        {
            get
            {
                // Fast path without the lock once the value is published.
                if (_productVersion != null)
                {
                    return _productVersion;
                }

                // Re-checked inside the lock so only one thread computes the value. It is built in a
                // local and published whole, so the unlocked read above never sees a partial value.
                lock (staticLock)
                {
                    if (_productVersion == null)
                    {
                        string version = null;
                        // GetEntryAssembly can return null, for example when managed code is
                        // started by an unmanaged host. In that case this step yields no version.
                        Assembly a = Assembly.GetEntryAssembly();
                        if (a != null)
                        {
                            object[] productCustomAttributes = a.GetCustomAttributes(
                                typeof(AssemblyInformationalVersionAttribute), false);
                            if (productCustomAttributes.Length > 0)
                            {
                                version = ((AssemblyInformationalVersionAttribute)productCustomAttributes[0]).InformationalVersion;
                            }
                        }

                        if (string.IsNullOrEmpty(version))
                        {

                            FileVersionInfo appFileVersion = GetAppFileVersionInfo();
                            if (appFileVersion != null)
                            {
                                version = appFileVersion.ProductVersion;
                            }

                            if (version != null)
                            {
                                version = version.Trim();
                            }
                        }

                        if (string.IsNullOrEmpty(version))
                        {
                            version = "1.0.0.0";
                        }
                        _productVersion = version;
                    }
                }

                return _productVersion;
            }
        }

        private static FileVersionInfo _appFileVersion;
        /// <summary>
        /// Cached under the same lock as ProductVersion. When there is no entry assembly, it
        /// returns null without caching, so the check repeats on every call.
        /// </summary>
        private static FileVersionInfo GetAppFileVersionInfo()
        {
            if (_appFileVersion != null)
            {
                return _appFileVersion;
            }

            lock (staticLock)
            {
                if (_appFileVersion == null)
                {
                    Assembly entryAssembly = Assembly.GetEntryAssembly();
                    if (entryAssembly == null)
                    {
                        return null;
                    }

                    // The entry point method's reflected type gives the module whose file version
                    // resource is read.
                    Type type = entryAssembly.EntryPoint.ReflectedType;
                    _appFileVersion = FileVersionInfo.GetVersionInfo(type.Module.FullyQualifiedName);

                    return _appFileVersion;
                }
            }
            return _appFileVersion;
        }
    }
}
