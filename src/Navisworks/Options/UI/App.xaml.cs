/*
 * Runs the standalone options editor as a WPF application. OnStartup parses the command line into
 * an AppParams, initialises the Navisworks API, UI culture, message box and help, checks that the
 * config and defaults files exist, loads them into the option database and then opens the editor
 * window. Transfer permissions reach DarkSkyUI as four Func<bool> callbacks, bound by reflection
 * to an interop assembly when it loads and otherwise returning true. After the window closes with
 * OK, the edited options are written to the config file or to the global options, and OnExit
 * terminates the API.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Reflection;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.Interop;
using Autodesk.Navisworks.Internal.ApiImplementation;
using Autodesk.Navisworks.Gui;
using Autodesk.Navisworks.Gui.Common;
using Autodesk.Navisworks.Gui.Common.View;
using Autodesk.Navisworks.Gui.Interface;

namespace Navisworks.Options.UI
{
    /// <summary>
    /// App: The main method class.
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Created in OnStartup and read again in MainWindow_Closed for the NoSave flag, the option
        /// path and the config path.
        /// </summary>
        private AppParams m_params;

        #region Methods

        /// <summary>
        /// Called when the application starts
        /// </summary>
        /// <param name="e">Event argument for the event that created this call</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            m_params = new AppParams(e.Args);
            // Valid is false only when the constructor recorded a command-line error, which it has
            // already shown, so nothing more is posted before exiting with -1.
            if (!m_params.Valid)
            {
                Shutdown(-1);
                return;
            }

            SyncfusionInt.InitialiseLicense();

            // The language from -lang is passed in here, or an empty string when that switch was
            // not given.
            ApplicationImpl.InitialiseApi(new ApplicationConfig { primary_lang = m_params.primary_lang });
            SetUICulture();

            // Initialise Message Box
            NWMessageBox.Initialise();

            // Initialise NWHelp.DefaultHelpFile to the session's product help file.
            NWHelp.DefaultHelpFile = LcUSession.GetWideString("help.product");

            // A help file that is not wiki help is replaced by the fixed wiki help target.
            if (!NWHelp.IsWikiHelp(NWHelp.DefaultHelpFile))
            {
                NWHelp.DefaultHelpFile = "WIKIHELP:NAV";
            }

            // print command line to logfile
            string cmdLine = "OptEd command line: ";
            // Each argument is followed by a space, so "-p foo" is logged as "OptEd command line:
            // -p foo ".
            foreach (string arg in e.Args)
            {
                cmdLine += arg + " ";
            }

            LcUError.LogWideString(cmdLine + "\n");

            string sError = null;
            if (!String.IsNullOrEmpty(m_params.config_path) && !File.Exists(m_params.config_path))
            {
                sError = String.Format(Autodesk.Navisworks.Api.Application.Resources.GetStringSafe("RoamerGui_OptionsFailLoadConfig{0}"), m_params.config_path);
            }
            // Both paths are checked, but when both files are missing the defaults message
            // overwrites the config one, so only that message is posted.
            if (!String.IsNullOrEmpty(m_params.defaults_path) && !File.Exists(m_params.defaults_path))
            {
                sError = String.Format(Autodesk.Navisworks.Api.Application.Resources.GetStringSafe("RoamerGui_OptionsFailDefaults{0}"), m_params.defaults_path);
            }
            if (!String.IsNullOrEmpty(sError))
            {
                LcUError.PostWideString(LcUSysErrorSeverity.error, sError);
                Shutdown(-1);
                return;
            }

            // Load config into database, also sets message file path etc
            bool rc = m_params.ParsePathFileParams();

            // The error message is checked before the return value; either failure shuts down with
            // exit code -1.
            if (!String.IsNullOrEmpty(m_params.error_message))
            {
                LcUError.PostWideString(LcUSysErrorSeverity.error, m_params.error_message);
                Shutdown(-1);
                return;
            }

            if (!rc)
            {
                Shutdown(-1);
                return;
            }

            // base.OnStartup, which raises the Startup event, runs only once the arguments are
            // valid and any config has loaded.
            base.OnStartup(e);

            // default functions allowing all transfers
            Func<bool> allow_downloads_wait_fn = () =>
            {
                return true;
            };
            Func<bool> allow_uploads_wait_fn = () =>
            {
                return true;
            };
            Func<bool> allow_downloads_nowait_fn = () =>
            {
                return true;
            };
            Func<bool> allow_uploads_nowait_fn = () =>
            {
                return true;
            };

            // create function pointers for darksky over reflection
            Func<string, MethodInfo[], object, Func<bool>, Func<bool>> BindOrDefault =
            (name, methodInfos, instance, defaultFn) =>
            {
                // Only public static methods are searched, so the instance argument to Invoke is
                // not used.
                return methodInfos.Where(m => m.Name == name)
                    .Select<MethodInfo, Func<bool>>(mi => ()
                        => (bool)mi.Invoke(instance, null))
                        .FirstOrDefault() ?? defaultFn;
            };
            // The catch covers loading the assembly, resolving the type and creating the instance,
            // all of which happen before any fallback is replaced. A bound Func calls its method
            // through MethodInfo.Invoke only when DarkSkyUI calls it, so exceptions thrown by that
            // method are not caught here.
            try
            {
                Assembly darkSkyAssembly = Assembly.LoadFrom("Navisworks.Roamer.Interop.dll");
                if (darkSkyAssembly != null)
                {
                    Type darkSkyType = darkSkyAssembly.GetType("Autodesk.Navisworks.Roamer.Interop.DarkSky");
                    object darkSkyInstance = Activator.CreateInstance(darkSkyType);

                    // Only public static methods are collected; a name with no match keeps the
                    // fallback passed in, and among overloads the first match wins.
                    var methodInfos = darkSkyType.GetMethods(BindingFlags.Public | BindingFlags.Static);

                    allow_downloads_wait_fn = BindOrDefault("AllowDownloads_Wait", methodInfos, darkSkyInstance, allow_downloads_wait_fn);
                    allow_uploads_wait_fn = BindOrDefault("AllowUploads_Wait", methodInfos, darkSkyInstance, allow_downloads_wait_fn);
                    allow_downloads_nowait_fn = BindOrDefault("AllowDownloads_NoWait", methodInfos, darkSkyInstance, allow_downloads_wait_fn);
                    allow_uploads_nowait_fn = BindOrDefault("AllowUploads_NoWait", methodInfos, darkSkyInstance, allow_downloads_wait_fn);
                }
            }
            catch
            {
            }

            // The callbacks are registered before the editor window is created.
            DarkSkyUI.Init(
                allow_downloads_wait_fn, allow_uploads_wait_fn,
                allow_downloads_nowait_fn, allow_uploads_nowait_fn);

            // Create Options editor and set the title.
            MainWindow = (Window)OptionsEditor.Create(m_params.opt_path, m_params.m_flags);
            MainWindow.Title = Autodesk.Navisworks.Api.Application.Resources.GetStringSafe("RoamerGUI_OptionsAppTitle");

            // Show / hide main window in taskbar
            MainWindow.ShowInTaskbar = true;

            // Register event handler
            MainWindow.Closed += MainWindow_Closed;

            // Show main window
            MainWindow.Show();
        }

        /// <summary>
        /// Handels the MainWindow.Closed event
        /// </summary>
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // Closing by anything other than OK, or from a sender that is not an OptionsEditor,
            // saves nothing.
            OptionsEditor main = sender as OptionsEditor;
            
            if ((main != null) && main.WasOK)
            {
                using(LcUOptionLock opt_lock = new LcUOptionLock())
                {

                    // With -x and both -p and -f given, only the edited set is written to the
                    // config file; otherwise the global options are saved.
                    if ((m_params.m_flags & EditFlags.NoSave) != 0 && 
                            !String.IsNullOrEmpty(m_params.opt_path) &&
                            !String.IsNullOrEmpty(m_params.config_path))
                    {
                        LcUOptionSet set = LcUOption.GetSet(m_params.opt_path, opt_lock);
                        
                        // Rename existing file, then attempt to save options to file.
                        string backup = m_params.config_path + "__";
                        // The existing file is first renamed, for example opts.xml to opts.xml__,
                        // so a failed save can restore it; after a successful save the copy is
                        // deleted.
                        File.Move(m_params.config_path, backup);
                        if (LcOpRegistry.SaveXMLOptions(set, m_params.config_path))
                        {
                            File.Delete(backup);
                            return;
                        }

                        // Save failed, rename backup file back to its original name
                        File.Move(backup, m_params.config_path);
                        // The original file is already restored before this error is posted.
                        string message = String.Format(Autodesk.Navisworks.Api.Application.Resources.GetStringSafe("RoamerGUI_OptionsSaveFailed{0}"), m_params.config_path);
                        LcUError.PostWideString(LcUSysErrorSeverity.error, message);
                        return;
                    }

                    // Reached when -x is absent or either path is empty; the option lock is still
                    // held during the save.
                    LcOpRegistry.SaveGlobalOptions();
                }
            }
        }

        /// <summary>
        /// Handels the OnExit event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnExit(ExitEventArgs e)
        {
            // The API is shut down before base.OnExit raises the Exit event, pairing with
            // InitialiseApi in OnStartup.
            ApplicationImpl.TerminateApi();

            base.OnExit(e);
        }

        private static void SetUICulture()
        {
            // When no locale tag is found, the thread keeps its current UI culture; only the
            // calling thread is changed.
            if (LcUResource.DetermineNavisworksLocaleTag("lcodapi.name", out string tag))
            {
                System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo(tag);
                System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
            }
        }
        #endregion //Methods
    }
}
