using System;
using System.IO;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.Interop;
using Autodesk.Navisworks.Gui;
using Autodesk.Navisworks.Internal.ApiImplementation;
using Navisworks.Options.UI;
using Xunit;

namespace OptionsEditor.Tests
{
  /// The WPF version's command line and loading, which touch no WPF type.
  public class AppParamsTests : IDisposable
  {
    private readonly string m_session = Ui.NewSession();

    public void Dispose()
    {
      Directory.Delete(Path.GetDirectoryName(m_session), true);
    }

    [Fact]
    public void ReadsTheCommandLineAndStopsOnAnUnknownArgument()
    {
      AppParams read = new AppParams(new[] { "-P", "dgn", "-f", "c.xml", "-lang", "-t", "-x", "-L", "-s", m_session });
      Assert.True(read.Valid);
      Assert.Equal(new[] { "dgn", "c.xml", "-t" }, new[] { read.opt_path, read.config_path, read.primary_lang });
      Assert.Equal(EditFlags.NoSave | EditFlags.ReadOnly, read.m_flags);

      AppParams wrong = null;
      bool box = false;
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
      string config = Path.Combine(m_session, "config.xml");
      string defaults = Path.Combine(m_session, "defaults.xml");
      File.WriteAllText(config, "<options><option name=\"file_readers.dgn.scale\">3</option><option name=\"file_readers.dgn.extra\">x</option></options>");
      File.WriteAllText(defaults, "<options><option name=\"scale\">1</option><option name=\"units\">m</option></options>");
      AppParams read = new AppParams(new[] { "-s", m_session, "-p", "dgn", "-f", config, "-d", defaults });
      ApplicationImpl.InitialiseApi(new ApplicationConfig());
      try
      {
        Assert.True(read.ParsePathFileParams());
        Assert.Equal("file_readers.dgn", read.opt_path);
        string saved = Path.Combine(m_session, "saved.xml");
        using (LcUOptionLock optionLock = new LcUOptionLock())
        {
          LcOpRegistry.SaveXMLOptions(LcUOption.GetSet(read.opt_path, optionLock), saved);
        }
        Assert.Equal(new[] { "file_readers.dgn.scale=3", "file_readers.dgn.units=m" }, Ui.Saved(saved));
      }
      finally
      {
        ApplicationImpl.TerminateApi();
      }
    }
  }
}
