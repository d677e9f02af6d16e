namespace OptionsEditor
{
  /// Shows the value of an option of a kind that this program does not edit, read-only, so that
  /// the value comes through OK as it was.
  class StubControl : System.Windows.Forms.TextBox
  {
    public StubControl()
    {
      ReadOnly = true;
    }
  }
}
