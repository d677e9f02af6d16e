/*
 * Tests the command-line reader AppParams and its loading of a configuration file over a defaults
 * file. Each test gets its own session folder from SessionTests. A parse that is expected to open
 * a window runs inside Ui.Run, so the window can be answered on an STA thread.
 */
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.Interop;
using Autodesk.Navisworks.Gui;
using Autodesk.Navisworks.Internal.ApiImplementation;
using Navisworks.Options.UI;
using Xunit;

namespace OptionsEditor.Tests
{
  /// The WPF version's command line and loading, which touch no WPF type.
  public class AppParamsTests : SessionTests
  {
    [Fact]
    public void ReadsTheCommandLineAndStopsOnAnUnknownArgument()
    {
      // "-lang" takes the next argument as its value even though it starts with a dash, so "-t"
      // becomes the language and is not read as a switch; "-x" and "-L" give eSave and eLayout,
      // which are the NoSave and ReadOnly aliases, and "-P" shows that switches match in any case.
      AppParams read = new AppParams(new[] { "-P", "dgn", "-f", "c.xml", "-lang", "-t", "-x", "-L", "-s", m_session });
      Assert.True(read.Valid);
      Assert.Equal(new[] { "dgn", "c.xml", "-t" }, new[] { read.opt_path, read.config_path, read.primary_lang });
      Assert.Equal(EditFlags.NoSave | EditFlags.ReadOnly, read.m_flags);

      AppParams wrong = null;
      bool box = false;
      // The unknown "-q" is expected to open a window, so the parse runs on Ui.Run's thread, and
      // the answer callback records that a window appeared and closes it so the parse can return.
      Ui.Run(() =>
      {
        wrong = new AppParams(new[] { "-s", m_session, "-q" });
        return 0;
      }, form =>
      {
        box = true;
        form.Close();
      });
      Assert.True(box);
      Assert.False(wrong.Valid);
      Assert.Equal("Unrecognised command line argument \"-q\"", wrong.error_message);
    }

    [Fact]
    public void LoadsAConfigOverItsDefaultsIntoTheSetAtFileReadersPath()
    {
      string config = InSession("config.xml", Options("file_readers.dgn.scale=3", "file_readers.dgn.extra=x"));
      string defaults = InSession("defaults.xml", Options("scale=1", "units=m"));
      AppParams read = new AppParams(new[] { "-s", m_session, "-p", "dgn", "-f", config, "-d", defaults });
      // ParsePathFileParams writes into the option heap, so the API is started first; a null
      // primary_lang falls back to en-US, and TerminateApi in the finally block empties the heap
      // and string table for the next test.
      ApplicationImpl.InitialiseApi(new ApplicationConfig());
      try
      {
        Assert.True(read.ParsePathFileParams());
        Assert.Equal("file_readers.dgn", read.opt_path);
        string saved = InSession("saved.xml");
        using (LcUOptionLock optionLock = new LcUOptionLock())
        {
          LcOpRegistry.SaveXMLOptions(LcUOption.GetSet(read.opt_path, optionLock), saved);
        }
        // The defaults file supplies the names: scale=1 and units=m, read relative to
        // file_readers.dgn. The configuration's scale=3 overrides the default, while its extra
        // option, which has no default, is expected to be dropped.
        Assert.Equal(new[] { "file_readers.dgn.scale=3", "file_readers.dgn.units=m" }, Ui.Saved(saved));
      }
      finally
      {
        ApplicationImpl.TerminateApi();
      }
    }
  }
}
