using System;
using System.IO;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.Interop;
using Autodesk.Navisworks.Internal.ApiImplementation;
using Autodesk.Navisworks.Gui;
using Autodesk.Navisworks.Gui.Common.OptionsEditor;
using Autodesk.Navisworks.Gui.Common.View;
using Autodesk.Navisworks.Gui.Common;
using Autodesk.Navisworks.Gui.Interface;
using Autodesk.Navisworks.Gui.Logic;
using Autodesk.Navisworks.Gui.Layout;

namespace OptionsEditor
{
  static class Program
  {
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static int Main(string[] args)
    {
      return MainImpl(args);
    }
    
    //////////////////////////////////////////////////////////////////////////////
  #region OptionsEditorMain

    /// Entry point
    /// \param args Command line arguments
    /// \return 0 on success, else error code
    private static int MainImpl(string[] args)
    {
      int retcode = 0;
      string opt_path = "";
      string config_path = "";
      string defaults_path = "";
      string sessions_path = "";
      string error_message = "";
      string primary_lang = "";

      // Value switches fill the ref strings and flag switches are OR-ed into the returned
      // EditFlags; an unknown or invalid argument is signalled only through error_message.
      EditFlags editFlags = ProcessCommandLine(args, ref opt_path, ref config_path, ref defaults_path, ref sessions_path, ref error_message, ref primary_lang);

      if (!string.IsNullOrEmpty(error_message))
      {
        NWMessageBox.Show(error_message, NWMessageBox.Icon.Error);
        return -1;
      }

      if (!string.IsNullOrEmpty(sessions_path))
      {
        // in app use combination of path + filename
        string optedSessionFile = Path.Combine(sessions_path, "OptionsEditor", "session.nwlic");
        // A session.nwlic directly in the given directory takes precedence; only when it is absent
        // and an OptionsEditor\session.nwlic exists is the path switched to that file.
        if (!File.Exists(Path.Combine(sessions_path, "session.nwlic")) && File.Exists(optedSessionFile))
        {
          sessions_path = optedSessionFile;
        }
      }
      else
      {
        // Without -s the session directory is the OptionsEditor folder next to this executable.
        string exePath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        sessions_path = Path.Combine(exePath, "OptionsEditor");
      }

      // resource and license loading will use the same session
      LcUSession.OverrideLoadingDir(sessions_path);

      // initialise the syncfusion controls
      SyncfusionInt.Initialise();

      // the OptionsEditorDlg might use the dock control
      ControlInit.Init();

      System.Windows.Forms.Application.EnableVisualStyles();
      System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

      // initialise the api config
      ApplicationConfig appconfig = new ApplicationConfig();
      appconfig.primary_lang = primary_lang;

      // required for Options and export
      ApplicationImpl.InitialiseApi(appconfig);

      // Set the UI langauge in case it is different from the user's OS locale settings
      // This needs to be ready to get the product name in the applications' title
      SetUICulture();

      // initialise the message box
      NWMessageBox.Initialise();

      // log the command line (for QA purposes)
      string full_command = "OptEd command line: ";
      // Each argument gets a trailing space, so the logged line ends with a space before the
      // newline.
      foreach (string arg in args)
        full_command += arg + " ";

      LcUError.LogWideString(full_command + "\n");


      // Both checks run, so when both files are missing the defaults message is the one reported.
      if (config_path.Length > 0 && !File.Exists(config_path))
      {
        error_message = string.Format(Application.Resources.GetStringSafe("RoamerGui_OptionsFailLoadConfig{0}"), config_path);
      }
      if (defaults_path.Length > 0 && !File.Exists(defaults_path))
      {
        error_message = string.Format(Application.Resources.GetStringSafe("RoamerGui_OptionsFailDefaults{0}"), defaults_path);
      }
      if (!string.IsNullOrEmpty(error_message))
      {
        LcUError.PostWideString(LcUSysErrorSeverity.eErrorSeverityHalt, error_message);
        retcode = -1;
      }
      else
      {
        retcode = MainI(editFlags, opt_path, config_path, defaults_path, ref error_message);
      }

      // The API is terminated on both the error and the success path.
      ApplicationImpl.TerminateApi();

      return retcode;
    }

    // Sets the UICulture based on the product language.
    // This MUST be done after InitialiseAPI() and before we ever create any top level UI windows
    // The driving product is Freedom.
    private static void SetUICulture()
    {
      string cultureName;
      if (LcUResource.DetermineNavisworksLocaleTag("lcodapi.name", out cultureName))
      {
        // Throws if the tag returned is not a culture name known to .NET.
        System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo(cultureName);
        System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
      }
    }

    /// Perform app's main function. Create and destroy main windows
    /// \param flags Operating flags
    /// \param opt_path Path to options heap to start editing
    /// \param config_path Configuration filename
    /// \param defaults_path Default options filename
    /// \param error_message Error message strijng
    /// \return 0 on success, else error code
    private static int MainI(EditFlags flags, string opt_path, string config_path, string defaults_path, ref string error_message)
    {
      bool parsed = ParsePathFileParams(ref opt_path, config_path, defaults_path, ref error_message);
      if (!string.IsNullOrEmpty(error_message))
      {
        LcUError.PostWideString(LcUSysErrorSeverity.eErrorSeverityHalt, error_message);
        return -1;
      }
      // A false result always comes with an error message here, so this return is reached only if
      // that ever changes.
      if (!parsed)
      {
        return -1;
      }

      //load our options
      OptionsEditorDlg optDlg = null;
      try
      {
        optDlg = OptionsEditorDlg.CreateDlg(opt_path, null, flags, null, null);
      }
      catch(ApplicationException exception)
      {
        LcUError.PostWideString(LcUSysErrorSeverity.eErrorSeverityHalt, exception.ToString());
        return -1;
      }

      //add our controls to the optionset factories
      CustomControlGenerator.CtrlGenT<StubControl>.AddControl(optDlg.Factory, LcOpOptionSet.ElementItemPathClass(), ControlFactory.eLevel.eBase);
      CustomControlGenerator.CtrlGenT<StubControl>.AddControl(optDlg.Factory, LcOpOptionSet.FindSelectionClass(), ControlFactory.eLevel.eBase);
      string resolvedFilename = "OptionsEditor.ico";
      // The icon is optional; if the data file cannot be found the dialog keeps its default icon.
      if (LcUResource.FindDataFile(DisplaySettings.ImageSubDir, "OptionsEditor.ico", out resolvedFilename, 60))
        optDlg.Icon = new System.Drawing.Icon(resolvedFilename);

      string title = Application.Resources.GetStringSafe("RoamerGUI_OptionsAppTitle");
      if (!string.IsNullOrEmpty(opt_path))
      {
        using (LcUOptionLock optionlock = new LcUOptionLock())
        {
          // The title names the edited option set when a -p path is given and the prefix resource
          // exists; otherwise the generic app title stays.
          Option option = Option.CreateHandle(opt_path, new OptionRoot(null));
          string exporter_title = Application.Resources.GetStringSafe("OptionsEditor_ExporterPrefix{0}");
          if (option != null && ! string.IsNullOrEmpty(exporter_title))
          {
            title = String.Format(exporter_title, option.GetUserName(optionlock));
          }
        }
      }
      optDlg.Title = title;

      //ensure the option editor is on the windows taskbar
      optDlg.ShowInTaskbar = true;
      
      //load the help file
      NWHelp.DefaultHelpFile = "options.chm";

      //set an alternate layout file so as not to interfere with other dialogs
      string configFolder = System.Windows.Forms.Application.UserAppDataPath;
      // The layout file sits in the user's application data folder, so this editor's docking
      // layout is kept apart from other dialogs.
      LogDialog.DialogLayoutFile = configFolder + "\\OptionsEditorDlg" + Workspace.FileExtension;

      //launch the option editors dialog
      if (optDlg.ShowModal() == NWDialogResult.OK)
      {
			  using(LcUOptionLock optionlock =  new LcUOptionLock()) 
        {
	        // Writing to a file needs all three of -x, -p and -f; if any is missing, the OK result
	        // saves the global options instead.
	        if((flags & EditFlags.eSave)!=0 && !string.IsNullOrEmpty(opt_path) && !string.IsNullOrEmpty(config_path))
		        {
			        // make the desired options root the root of the heap
			        LcUOptionSet desired_root = LcUOption.GetSet(opt_path, optionlock);

			        // save it in a temporary file first
			        string tempsave = config_path + "__";
			        // The edited heap is written to config_path while the previous file is parked
			        // at config_path + "__"; on success the parked copy is deleted, on failure it
			        // is moved back so the original file is restored. File.Move throws if
			        // config_path is missing or the "__" file already exists.
			        File.Move(config_path, tempsave);
			        if(LcOpRegistry.SaveXMLOptions(desired_root, config_path))
				      {
					      File.Delete(tempsave);
				      }
			        else
			        {
				        File.Move(tempsave, config_path);
				        string failed_save_msg = String.Format(Application.Resources.GetStringSafe("RoamerGUI_OptionsSaveFailed{0}"), config_path);
				        LcUError.PostWideString(LcUSysErrorSeverity.eErrorSeverityHalt, failed_save_msg);
			        }
		        }
	        else
	        {
		        // Save the global options that we manage.
                LcOpRegistry.SaveGlobalOptions();
	        }
        }
      }

      return 0;
    }

    //////////////////////////////////////////////////////////////////////////////
    // There are three approaches in calling Options Editor.
    // OptionsEditor <- Options Editor for Freedom 
    // OptionsEditor -p product.options -f config.xml -d defaults.xml -s userName -x - 
    // OptionsEditor -p product.options -d defaults.xml - Exporters

    /// Load the files as defined in the parameters and merges the contents
    /// into the option heap that is to be edited. 
    /// \param optpath Path to option heap being edited.
    /// \param filename The configuration file to be loaded.
    /// \param defaults Path to 'defaults' file (be it .xml, .cfg, .dat or equivalent)
    /// \param error Error message string
    /// \return true if load operation succeeded, else false
    private static bool ParsePathFileParams(ref string optpath, string filename, string defaults, ref string error)
    {
      // With no -f file nothing is loaded and the heap is edited as it stands; this is not an
      // error.
      if (string.IsNullOrEmpty(filename))
      {
        return true;
      }

      if (string.IsNullOrEmpty(optpath))
      {
        error = Application.Resources.GetStringSafe("RoamerGui_OptionsFailNoPath");
        return false;
      }

      using (LcUOptionLock optionLock = new LcUOptionLock())
      {
        // in Options Editor for Freedom optpath only has the root, "common"
        // we need to prepend file extension of the heap
        LcUOptionSet test_heap = LcUOption.GetSet(optpath, optionLock);
        // A path that does not resolve to an existing set is assumed to be a file-reader name,
        // e.g. "common" becomes "file_readers.common"; a path already containing "file_readers."
        // is left as is even if it does not resolve.
        if ((test_heap == null) && optpath.Contains("file_readers.") == false)
        {
          // graft onto the file-reader heaps
          optpath = "file_readers." + optpath;
        }

        bool customOptions = false;

        // load the default options
        if (string.IsNullOrEmpty(defaults) == false)
        {
          LcUOptionSet defaultsOptions = LcOpRegistry.LoadXMLOptions(defaults);
          if (defaultsOptions != null)
          {
            // The defaults replace the set at optpath, and their presence switches the later XML
            // merge from Unite to SetValues.
            LcUOption.DefineSet(optpath, defaultsOptions);
            customOptions = true;
          }

          if (customOptions == false)
          {
            error = string.Format(Application.Resources.GetStringSafe("RoamerGui_OptionsFailDefaults{0}"), defaults);
            return false;
          }
        }

        // load the user's options - merge them with the defaults 
        if (string.Compare(Path.GetExtension(filename), ".cfg", true) == 0)
        {
          LcOpPlugin loadResult = LcOpDB.LoadOptionSetFromConfig(filename, optpath);
          if (loadResult == null)
          {
            error = string.Format(Application.Resources.GetStringSafe("RoamerGui_OptionsFailLoadConfig{0}"), filename);
            return false;
          }
        }
        else if (string.Compare(Path.GetExtension(filename), ".xml", true) == 0)
        {
          LcUOptionSet loadOptions = LcOpRegistry.LoadXMLOptions(filename);
          if (loadOptions == null)
          {
            error = string.Format(Application.Resources.GetStringSafe("RoamerGui_OptionsFailLoadConfig{0}"), filename);
            return false;
          }

          LcUOptionSet optpathRoot = LcUOption.GetRoot(optionLock);
          // With defaults loaded, user values only overwrite values of the defined options;
          // without them, the loaded set is united into the root so its options are added.
          if (customOptions)
          {
            optpathRoot.SetValues(loadOptions);
          }
          else
          {
            optpathRoot.Unite(loadOptions);
          }
        }
        else
        {
          error = string.Format(Application.Resources.GetStringSafe("RoamerGui_OptionsFailLoadConfig{0}"), filename);
          return false;
        }

        // load the names
        string nameFile = Path.ChangeExtension(filename, ".name");
        LcUResource.ReadNameFile(nameFile, null);

      }

      return true;
    }
  #endregion
    #region
    // It shall be a warning if a user uses non CAD options to open options editor since
    // non CAD product options may crash the application. The process shall be:
    // user double-clicks:     NLC shows warning dialog to recommend notepad to open them
    // user right-clicks, open:    NLC passes parameter product = freedom to Options Editor

    // which options to edit
    // -p <path> heap to edit, default is "file_readers" (since Roamer does currently have no other options to edit)
    // -f <filename> file to contain modified options, default Options Editor
    // screws up completely if no default is given and file_readers is specified
    // -d <filename> file to contain initial options setting
    private static EditFlags ProcessCommandLine(string[] args, ref string opt_path, ref string config_path, ref string defaults_path, ref string session_path, ref string error_message, ref string primary_lang)
    {
      EditFlags editFlags = EditFlags.eNone;

      string lastarg = "";
      foreach (string arg in args)
      {
        // passes picked-up argument (arg) and argument before that (lastarg)
        editFlags |= ProcessCommandLineR(arg, lastarg, ref opt_path, ref config_path, ref defaults_path, ref session_path, ref error_message, ref primary_lang);

        lastarg = arg;
      }

      return editFlags;
    }

    private static EditFlags ProcessCommandLineR(string arg, string lastarg, ref string opt_path, ref string config_path, ref string defaults_path, ref string sessions_path, ref string error_message, ref string primary_lang)
    {
      // The previous argument is checked first, so the value after -f, -d, -s, -p or -lang is
      // taken as that option's value even when it looks like a flag, e.g. "-p -x" sets opt_path to
      // "-x" and does not set eSave.
      switch (lastarg.ToLower())
      {
        case "-f":
        {
          config_path = arg;
          
          return EditFlags.eNone;
        }
        case "-d":
        {
          defaults_path = arg;
          
          return EditFlags.eNone;
        }
        case "-s":
        {
          if (Directory.Exists(arg))
          {
            sessions_path = arg;
          }
          else
          {
            // Only a directory is accepted for -s, despite the message wording.
            error_message = "Failed to load session file \""+arg+"\"";
          }
          return EditFlags.eNone;
        }
        case "-p":
        {
          opt_path = arg;
          
          return EditFlags.eNone;
        }
        case "-lang":
        {
          primary_lang = arg;
          
          return EditFlags.eNone;
        }
      }
      
      switch (arg.ToLower())
      {
        case "-t":
        {
          return EditFlags.eAdvanced;
        }
        case "-l":
        {
          return EditFlags.eLayout;
        }
        case "-a":
        {
          return EditFlags.eSilent;
        }
        case "-x":
        {
          return EditFlags.eSave;
        }
        // A value-taking switch yields no flag by itself; its value is picked up on the next
        // argument by the first switch above. A switch given as the last argument is silently
        // ignored.
        case "-f":
        case "-d":
        case "-p":
        case "-s":
        case "-lang":
        {
          return EditFlags.eNone;
        }
      }

      // Any other argument overwrites error_message, so only the last unrecognised argument is
      // reported, and MainImpl stops before any initialisation.
      error_message = "Unrecognised command line argument \"" + arg + "\"";
      return EditFlags.eNone;
    }
    #endregion
  }
}
