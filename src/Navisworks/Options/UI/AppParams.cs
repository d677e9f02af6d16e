/*
 * Parses the options editor's command line and loads the requested option set into the option
 * database. The constructor fills the path fields and edit flags, shows any argument error,
 * resolves the session folder and points session loading at it. App calls ParsePathFileParams
 * later, after initialising the API. That method may prefix opt_path, defines a defaults set,
 * merges a .cfg or .xml config and reads the matching .name file, recording any failure in
 * error_message.
 */
using System;
using System.IO;
using System.Reflection;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.Interop;
using Autodesk.Navisworks.Gui;

namespace Navisworks.Options.UI
{
    class AppParams
    {
        /// <summary>
        /// Becomes true only when the constructor finishes without a command-line error.
        /// </summary>
        public bool Valid { get; private set; }

        /// <summary>
        /// These fields start empty rather than null, so options that were not given read as absent
        /// in the IsNullOrEmpty checks.
        /// </summary>
        public string opt_path = "";
        public string config_path = "";
        public string defaults_path = "";
        public string session_path = "";
        /// <summary>
        /// Holds only the latest error, because each new failure overwrites the previous one.
        /// </summary>
        public string error_message = "";
        public string primary_lang = "";
        
        /// <summary>
        /// Bitwise union of every flag switch seen, so repeating a switch has no further effect.
        /// </summary>
        public EditFlags m_flags;

        /// <summary>
        /// Constructor - parse the command line arguments
        /// </summary>
        /// <param name="args">Argument array, split by white space</param>
        public AppParams(string[] args)
        {
            Valid = false;
            ProcessCommandLine(args);
            // After an argument error the constructor stops, leaving Valid false and session
            // loading unchanged.
            if (!String.IsNullOrEmpty(error_message))
            {
                NWMessageBox.Show(error_message, NWMessageBox.Icon.Information);
                return;
            }

            //  Use the args paths if present
            if (!String.IsNullOrEmpty(session_path))
            {
                // A -s directory that contains session.nwlic is used as given. If it does not, but
                // its OptionsEditor subfolder contains one, session_path becomes the full path of
                // that nested file. If neither file exists, the given directory is kept.
                string test_path = Path.Combine(session_path, "OptionsEditor", "session.nwlic");
                if (!File.Exists(Path.Combine(session_path, "session.nwlic")))
                {
                    if (File.Exists(test_path))
                    {
                        session_path = test_path;
                    }
                }
            }

            // otherwise use the OptionsEditor folder beside the assembly
            else
            {
                // Without -s, the default is the OptionsEditor folder next to the running
                // assembly, and its existence is not checked.
                string assy_dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                session_path = Path.Combine(assy_dir, "OptionsEditor");
            }

            // This is reached from both branches, so session loading is redirected whenever the
            // arguments were valid.
            LcUSession.OverrideLoadingDir(session_path);

            Valid = true;
        }

        public bool ParsePathFileParams()
        {
            // With no -f there is nothing to load, and the database is left untouched.
            if (String.IsNullOrEmpty(config_path))
            {
                return true;
            }

            // A config file needs -p to name the option set it belongs to.
            if (String.IsNullOrEmpty(opt_path))
            {
                error_message = Autodesk.Navisworks.Api.Application.Resources.GetStringSafe("RoamerGui_OptionsFailNoPath");
                return false;
            }

            using(LcUOptionLock opt_lock = new LcUOptionLock())
            {
                LcUOptionSet set = LcUOption.GetSet(opt_path, opt_lock);
                // When the set is not found and the path lacks "file_readers.", the prefix is
                // added, so "foo" becomes "file_readers.foo". The new path is not looked up again,
                // and App later uses this changed opt_path for the editor and for the save on
                // close.
                if ((set == null) && !opt_path.Contains("file_readers."))
                {
                    //  Try again, with file_readers prefix
                    opt_path = "file_readers." + opt_path;
                }

                bool defaultsSet = false;

                // Load optional defaults.xml file
                if (!String.IsNullOrEmpty(defaults_path))
                {
                    LcUOptionSet defaults = LcOpRegistry.LoadXMLOptions(defaults_path);
                    if (defaults != null)
                    {
                        // Whether defaults were defined here decides how an XML config is merged
                        // below.
                        LcUOption.DefineSet(opt_path, defaults);
                        defaultsSet = true;
                    }

                    if (!defaultsSet)
                    {
                        error_message = String.Format(Autodesk.Navisworks.Api.Application.Resources.GetStringSafe("RoamerGui_OptionsFailDefaults{0}"), defaults_path);
                        return false;
                    }
                }

                // The extension match ignores case, so .CFG and .Xml both qualify; any other
                // extension is an error.
                if (String.Compare(Path.GetExtension(config_path), ".cfg", true) == 0)
                {
                    // A .cfg config is loaded into the set at opt_path whether or not defaults
                    // were defined.
                    if (LcOpDB.LoadOptionSetFromConfig(config_path, opt_path) == null)
                    {
                        error_message = String.Format(Autodesk.Navisworks.Api.Application.Resources.GetStringSafe("RoamerGui_OptionsFailLoadConfig{0}"), config_path);
                        return false;
                    }
                }
                else if (String.Compare(Path.GetExtension(config_path), ".xml", true) == 0)
                {
                    LcUOptionSet configSet = LcOpRegistry.LoadXMLOptions(config_path);
                    if (configSet == null)
                    {
                        error_message = String.Format(Autodesk.Navisworks.Api.Application.Resources.GetStringSafe("RoamerGui_OptionsFailLoadConfig{0}"), config_path);
                        return false;
                    }
                    LcUOptionSet dbRoot = LcUOption.GetRoot(opt_lock);
                    // The XML config is merged into the database root, using SetValues when a
                    // defaults set was defined and Unite when none was.
                    if (defaultsSet)
                    {
                        dbRoot.SetValues(configSet);
                    }
                    else
                    {
                        dbRoot.Unite(configSet);
                    }
                }
                else
                {
                    error_message = String.Format(Autodesk.Navisworks.Api.Application.Resources.GetStringSafe("RoamerGui_OptionsFailLoadConfig{0}"), config_path);
                    return false;
                }

                // Load a message file in case there is a custom dll..
                LcUResource.ReadNameFile(Path.ChangeExtension(config_path, ".name"));
            }

            // Reached only after the config has loaded and the .name file beside it has been read,
            // for example opts.name for opts.cfg.
            return true;
        }

        private void ProcessCommandLine(string[] args)
        {
            EditFlags flags = 0;
            string lastArg = "";

            // Each argument is handled together with the one before it, so a value is taken by the
            // preceding switch. For example, "-p foo -l" sets opt_path to foo (foo paired with -p)
            // and then adds ReadOnly for -l (paired with foo).
            for (int i = 0; i != args.Length; i++)
            {
                string arg = args[i];
                // A value becomes lastArg, so a value spelled like a switch also acts as one: in
                // "-p -f a.xml", -f becomes opt_path and a.xml becomes config_path.
                flags |= ProcessCommandLineR(arg, lastArg);
                lastArg = arg;
            }

            m_flags = flags;
        }

        private EditFlags ProcessCommandLineR(string arg, string lastarg)
        {
            // Switches are matched ignoring case; when lastarg is a value switch, arg is stored as
            // its value and is not checked as a switch itself.
            switch (lastarg.ToLower())
            {
                case "-f":
                    {
                        config_path = arg;
                        return 0;
                    }
                case "-d":
                    {
                        defaults_path = arg;
                        return 0;
                    }
                case "-s":
                    {
                        // -s is accepted only for an existing directory; otherwise an error is
                        // recorded and the constructor shows it.
                        if (Directory.Exists(arg))
                        {
                            session_path = arg;
                        }
                        else
                        {
                            error_message = "Failed to load session file \"" + arg + "\"";
                        }
                        return 0;
                    }
                case "-p":
                    {
                        opt_path = arg;
                        return 0;
                    }
                case "-lang":
                    {
                        primary_lang = arg;
                        return 0;
                    }
                default:
                    {
                        string larg = arg.ToLower();
                        if (larg == "-t")
                        {
                            return EditFlags.Restricted;
                        }
                        if (larg == "-l")
                        {
                            return EditFlags.ReadOnly;
                        }
                        if (larg == "-a")
                        {
                            return EditFlags.Hidden;
                        }
                        if (larg == "-x")
                        {
                            return EditFlags.NoSave;
                        }
                        // A value switch adds no flag itself, because its value is read on the
                        // next call; a value switch given as the last argument is dropped without
                        // any error.
                        if (larg == "-f" || larg == "-d" || larg == "-p" || larg == "-s" || larg == "-lang")
                        {
                            return 0;
                        }

                        // An unknown token records an error, but parsing continues, so a later
                        // error can replace this message.
                        error_message = "Unrecognised command line argument \"" + arg + "\"";
                        return 0;
                    }
            }
        }


    }
}
