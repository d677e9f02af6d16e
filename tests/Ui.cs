using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OptionsEditor.Tests
{
  /// Runs code that opens windows on an STA thread, as a person would answer them.
  static class Ui
  {
    /// Runs body; each window that it opens is handed to answer, on the window's thread.
    /// Returns body's result and what was written to the error channel.
    public static Tuple<int, string> Run(Func<int> body, Action<Form> answer)
    {
      TextWriter console = Console.Error;
      StringWriter errors = new StringWriter();
      Console.SetError(errors);
      int result = 0;
      Exception failure = null;
      Thread thread = new Thread(() =>
      {
        try { result = body(); }
        catch (Exception e) { failure = e; }
      });
      thread.SetApartmentState(ApartmentState.STA);
      thread.Start();
      Form answered = null;
      DateTime deadline = DateTime.Now.AddSeconds(60);
      while (!thread.Join(50) && DateTime.Now < deadline)
      {
        Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != answered && f.IsHandleCreated && f.Visible);
        if (form != null)
        {
          answered = form;
          form.Invoke((Action)(() =>
          {
            try { answer(form); }
            catch (Exception e) { failure = e; form.Close(); }
          }));
        }
      }
      Console.SetError(console);
      Assert.True(thread.Join(0), "the program did not end");
      if (failure != null)
      {
        throw new Exception("failed", failure);
      }
      return Tuple.Create(result, errors.ToString());
    }

    /// The options editor's own entry point.
    public static int Main(string[] args)
    {
      return (int)typeof(StubControl).Assembly.EntryPoint.Invoke(null, new object[] { args });
    }

    public static Tuple<int, string> Program(Action<Form> answer, params string[] args)
    {
      return Run(() => Main(args), answer);
    }

    /// The options in an options file, as name=value.
    public static string[] Saved(string file)
    {
      return XDocument.Load(file).Root.Elements("option").Select(o => (string)o.Attribute("name") + "=" + o.Value).OrderBy(o => o).ToArray();
    }

    /// A session folder, copied from the one that ships beside the program, in a new temporary
    /// folder of its own.
    public static string NewSession()
    {
      string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OptionsEditor");
      string session = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "OptionsEditor");
      foreach (string file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
      {
        string copy = session + file.Substring(shipped.Length);
        Directory.CreateDirectory(Path.GetDirectoryName(copy));
        File.Copy(file, copy);
      }
      return session;
    }
  }

  /// A test with a session folder of its own, deleted after it.
  public abstract class SessionTests : IDisposable
  {
    protected readonly string m_session = Ui.NewSession();

    public void Dispose()
    {
      Directory.Delete(Path.GetDirectoryName(m_session), true);
    }

    /// An options file's text with the options name=value.
    protected static string Options(params string[] options)
    {
      return "<options>" + string.Concat(options.Select(o => "<option name=\"" + o.Replace("=", "\">") + "</option>")) + "</options>";
    }

    /// The path of a file in the session, written with text where that is given.
    protected string InSession(string name, string text = null)
    {
      string path = Path.Combine(m_session, name);
      if (text != null)
        File.WriteAllText(path, text);
      return path;
    }
  }
}
