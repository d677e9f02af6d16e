/*
 * Runs the options editor through its real entry point with Ui.Program, always passing this test's
 * session folder with "-s". Each test answers the window that opens by reading or setting rows and
 * pressing OK or Cancel. It then checks the exit code, the text written to the error channel and
 * the files left in the session. Rows and Press act on the dialog as a person would, so every path
 * from the command line to the saved file is exercised.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Navisworks.Gui;
using Autodesk.Navisworks.Gui.Common.OptionsEditor;
using Xunit;

namespace OptionsEditor.Tests
{
  /// The options editor's jobs, each through its entry point with a session folder of its own.
  public class EditorTests : SessionTests
  {
    /// The dialog's rows: each option's control by the option's full name.
    private static Dictionary<string, Control> Rows(Form dialog)
    {
      // The panel holds a label and then a control for each option; the labels keep an empty Name,
      // so the filter leaves only the editing controls, keyed by the full option name that the
      // dialog gives each of them.
      return dialog.Controls.OfType<TableLayoutPanel>().Single().Controls.Cast<Control>().Where(c => c.Name != "").ToDictionary(c => c.Name);
    }

    /// <summary>
    /// The accept and cancel buttons carry DialogResult OK and Cancel, so clicking one closes the
    /// modal dialog with that result.
    /// </summary>
    private static void Press(Form dialog, bool ok)
    {
      ((Button)(ok ? dialog.AcceptButton : dialog.CancelButton)).PerformClick();
    }

    /// <summary>
    /// Sets one option's row to value and presses OK or Cancel; the result pairs the program's exit
    /// code with what it wrote to the error channel.
    /// </summary>
    private Tuple<int, string> Edit(string name, string value, bool ok, params string[] args)
    {
      return Ui.Program(dialog =>
      {
        Rows(dialog)[name].Text = value;
        Press(dialog, ok);
      }, new[] { "-s", m_session }.Concat(args).ToArray());
    }

    [Fact]
    public void OkSavesTheGlobalOptionsForTheNextStartAndCancelSavesNothing()
    {
      Assert.Equal(0, Edit("file_readers.dwg.tolerance", "0.5", true).Item1);
      Assert.Contains("file_readers.dwg.tolerance=0.5", Ui.Saved(InSession("global_options.xml")));

      string shown = null;
      // A second start of the program must show 0.5, which shows that the value saved by the first
      // run is loaded again; the change to 9 is then cancelled and must leave the file as it was.
      Ui.Program(dialog =>
      {
        shown = Rows(dialog)["file_readers.dwg.tolerance"].Text;
        Rows(dialog)["file_readers.dwg.tolerance"].Text = "9";
        Press(dialog, false);
      }, "-s", m_session);
      Assert.Equal("0.5", shown);
      Assert.Contains("file_readers.dwg.tolerance=0.5", Ui.Saved(InSession("global_options.xml")));
    }

    [Fact]
    public void EditsOneSetTitledWithItsLastSegment()
    {
      string title = null;
      string[] names = null;
      Ui.Program(dialog =>
      {
        title = dialog.Text;
        names = Rows(dialog).Keys.OrderBy(n => n).ToArray();
        Press(dialog, false);
      }, "-s", m_session, "-p", "file_readers.dwg");
      // No string table entry names file_readers.dwg, so the title ends with the set's last dotted
      // segment, dwg.
      Assert.Equal("Options Editor - dwg", title);
      // Only the options under file_readers.dwg are shown, and the shipped session is expected to
      // hold exactly these two.
      Assert.Equal(new[] { "file_readers.dwg.load_hidden", "file_readers.dwg.tolerance" }, names);
    }

    /// <summary>
    /// Without defaults, the rows are the configuration's own dgn options. With defaults.xml,
    /// scale=3 overrides the default 1, units=m is added and extra is dropped. From config.cfg, the
    /// plain relative lines become file_readers.dgn.scale=4 and units=ft.
    /// </summary>
    [Theory]
    [InlineData("config.xml", false, "file_readers.dgn.extra=x", "file_readers.dgn.scale=3")]
    [InlineData("config.xml", true, "file_readers.dgn.scale=3", "file_readers.dgn.units=m")]
    [InlineData("config.cfg", false, "file_readers.dgn.scale=4", "file_readers.dgn.units=ft")]
    public void LoadsAConfigIntoTheSetAtFileReadersPath(string config, bool defaults, params string[] expected)
    {
      // The configuration also holds file_readers.dwg.tolerance, which lies outside the edited set
      // and must not appear in any case's rows.
      InSession("config.xml", Options("file_readers.dgn.scale=3", "file_readers.dgn.extra=x", "file_readers.dwg.tolerance=0.2"));
      InSession("config.cfg", "scale=4\nunits=ft\n");
      // config.name shares its base name with both config.xml and config.cfg, so every case
      // expects its strings: "Design files" in the title and "Scale" as a label.
      InSession("config.name", "file_readers.dgn=Design files\nfile_readers.dgn.scale=Scale\n");
      InSession("defaults.xml", Options("scale=1", "units=m"));
      // InSession without text only builds the path; the files were all written above.
      string[] args = { "-p", "dgn", "-f", InSession(config) };
      if (defaults)
        args = args.Concat(new[] { "-d", InSession("defaults.xml") }).ToArray();

      string title = null;
      string[] rows = null;
      string[] labels = null;
      Ui.Program(dialog =>
      {
        title = dialog.Text;
        rows = Rows(dialog).Values.Select(c => c.Name + "=" + c.Text).OrderBy(r => r).ToArray();
        labels = dialog.Controls.OfType<TableLayoutPanel>().Single().Controls.OfType<Label>().Select(l => l.Text).ToArray();
        Press(dialog, true);
      }, new[] { "-s", m_session }.Concat(args).ToArray());

      Assert.Equal("Options Editor - Design files", title);
      Assert.Equal(expected, rows);
      Assert.Contains("Scale", labels);
    }

    [Fact]
    public void SavesTheSetBackToTheConfigFileOrRestoresItWhereTheWriteFails()
    {
      string config = InSession("config.xml", Options("file_readers.dgn.scale=3"));
      // The global options are captured first to show that a "-x" run saves only to the
      // configuration file and leaves global_options.xml untouched.
      string global = File.ReadAllText(InSession("global_options.xml"));

      Assert.Equal(0, Edit("file_readers.dgn.scale", "5", true, "-x", "-p", "dgn", "-f", config).Item1);
      Assert.Equal(new[] { "file_readers.dgn.scale=5" }, Ui.Saved(config));
      // A file at the configuration's path plus "__" must not be left behind after a save.
      Assert.False(File.Exists(config + "__"));
      Assert.Equal(global, File.ReadAllText(InSession("global_options.xml")));

      // A control character can't be written to XML.
      string errors = Edit("file_readers.dgn.scale", "\u0001", true, "-x", "-p", "dgn", "-f", config).Item2;
      // The failed write must leave the configuration holding the 5 from the first run, with no
      // "__" file left and an error reported on the error channel.
      Assert.Equal(new[] { "file_readers.dgn.scale=5" }, Ui.Saved(config));
      Assert.False(File.Exists(config + "__"));
      Assert.Contains("Could not save the options", errors);
    }

    /// <summary>
    /// "box" cases expect a window other than the editor dialog; the others expect the given text
    /// on the error channel. config.txt fails as a configuration file even though it holds a valid
    /// name=value line, and broken.xml fails because its XML is unclosed.
    /// </summary>
    [Theory]
    [InlineData("box", "-q")]
    [InlineData("box", "-s", "no such folder")]
    [InlineData("Could not load the configuration file", "-p", "dgn", "-f", "{s}/missing.xml")]
    [InlineData("Could not load the defaults file", "-p", "dgn", "-f", "{s}/config.xml", "-d", "{s}/missing.xml")]
    [InlineData("needs the path of the options", "-f", "{s}/config.xml")]
    [InlineData("Could not load the configuration file", "-p", "dgn", "-f", "{s}/config.txt")]
    [InlineData("Could not load the defaults file", "-p", "dgn", "-f", "{s}/config.xml", "-d", "{s}/broken.xml")]
    [InlineData("There are no options at \"no.such.set\"", "-p", "no.such.set")]
    public void StopsWithAnErrorOnBadArgumentsAndFiles(string error, params string[] args)
    {
      InSession("config.xml", Options("file_readers.dgn.scale=3"));
      InSession("config.txt", "scale=3");
      InSession("broken.xml", "<options>");
      bool box = false;
      // "{s}" in the arguments is replaced by the session path, so missing and broken files are
      // looked for inside this test's session.
      Tuple<int, string> run = Ui.Program(form =>
      {
        // Whatever window opens is closed so the program can end; box records whether it was
        // something other than the editor dialog.
        box = !(form is OptionsEditorDlg);
        form.Close();
      }, new[] { "-s", m_session }.Concat(args.Select(a => a.Replace("{s}", m_session))).ToArray());

      // Every bad argument or file is expected to end the program with -1.
      Assert.Equal(-1, run.Item1);
      Assert.Equal(error == "box", box);
      if (!box)
        Assert.Contains(error, run.Item2);
    }

    [Fact]
    public void TakesTheSessionFromItsOptionsEditorFolderAndTheLanguageFromLang()
    {
      // "-s" is given the parent of the session's OptionsEditor folder, and the program is
      // expected to find the session in its OptionsEditor folder.
      File.WriteAllText(InSession("session.nwlic"), "");
      Directory.CreateDirectory(InSession("de-DE"));
      // A de-DE folder holding lcodapi.name makes de-DE a usable language, so its app title string
      // is expected as the dialog title.
      InSession("de-DE/lcodapi.name", "RoamerGUI_OptionsAppTitle=Optionen\n");
      string title = null;
      string culture = null;
      int rows = 0;
      // Ui.Run is used instead of Ui.Program so that the UI culture can be read on the program's
      // own thread after Main returns.
      Ui.Run(() =>
      {
        int code = Ui.Main(new[] { "-s", Path.GetDirectoryName(m_session), "-lang", "de-DE" });
        culture = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
        return code;
      }, dialog =>
      {
        title = dialog.Text;
        rows = Rows(dialog).Count;
        Press(dialog, false);
      });
      Assert.Equal("Optionen", title);
      Assert.Equal("de-DE", culture);
      // With no "-p", every option of the shipped session is shown, and the session is expected to
      // hold three.
      Assert.Equal(3, rows);
    }

    [Fact]
    public void ShowsSelectionOptionsInStubControlsAndKeepsTheirValues()
    {
      // The global options give two options the ElementItemPath and FindSelection classes, plus
      // one option with no class.
      InSession("global_options.xml", "<options><option name=\"a.path\" class=\"ElementItemPath\">x/y</option>" +
        "<option name=\"a.find\" class=\"FindSelection\">all</option><option name=\"a.text\">t</option></options>");
      string[] kinds = null;
      Ui.Program(dialog =>
      {
        // The cast to TextBox holds for every row because StubControl derives from TextBox.
        kinds = Rows(dialog).Values.Select(c => c.Name + "=" + c.GetType().Name + (((TextBox)c).ReadOnly ? " read-only" : "")).ToArray();
        Press(dialog, true);
      }, "-s", m_session);
      // The rows keep the order of the options file, while the saved names below are sorted by
      // Ui.Saved.
      Assert.Equal(new[] { "a.path=StubControl read-only", "a.find=StubControl read-only", "a.text=TextBox" }, kinds);
      // Pressing OK writes back every row's text, so the read-only rows save their values
      // unchanged.
      Assert.Equal(new[] { "a.find=all", "a.path=x/y", "a.text=t" }, Ui.Saved(InSession("global_options.xml")));
    }

    [Fact]
    public void ReadsSwitchesInAnyCaseAndTakesTheArgumentAfterOneAsItsValue()
    {
      EditFlags flags = EditFlags.eNone;
      string title = null;
      Ui.Program(dialog =>
      {
        flags = ((OptionsEditorDlg)dialog).Flags;
        title = dialog.Text;
        Press(dialog, false);
      }, "-S", m_session, "-A", "-l", "-LANG", "-t", "-X");
      // "-A" gives eSilent, "-l" gives eLayout and "-X" gives eSave, read regardless of case.
      Assert.Equal(EditFlags.eSilent | EditFlags.eLayout | EditFlags.eSave, flags);
      Assert.Equal("Options Editor", title);
    }
  }
}
