// Stand-in for the host application's user interface library, which cannot be had here: the
// message box, the help and start-up hooks, and the two options editor windows, as far as the
// programs in src/ call them.
using System;
using System.Collections.Generic;
using Autodesk.Navisworks.Api.Interop;

namespace Autodesk.Navisworks.Gui
{
    using System.Windows.Forms;

    [Flags]
    public enum EditFlags
    {
        eNone = 0,
        eAdvanced = 1,
        eLayout = 2,
        eSilent = 4,
        eSave = 8,
        Restricted = eAdvanced,
        ReadOnly = eLayout,
        Hidden = eSilent,
        NoSave = eSave
    }

    public static class NWMessageBox
    {
        public enum Icon
        {
            Error,
            Information
        }

        public static void Initialise()
        {
        }

        public static void Show(string text, Icon icon)
        {
            MessageBox.Show(text, "", MessageBoxButtons.OK, icon == Icon.Error ? MessageBoxIcon.Error : MessageBoxIcon.Information);
        }
    }

    public static class NWHelp
    {
        public static string DefaultHelpFile;

        public static bool IsWikiHelp(string file)
        {
            return file.StartsWith("WIKIHELP:", StringComparison.Ordinal);
        }
    }

    /// Starts a control library that is not here: does nothing.
    public static class SyncfusionInt
    {
        public static void Initialise()
        {
        }

        public static void InitialiseLicense()
        {
        }
    }

    public static class DarkSkyUI
    {
        private static Func<bool>[] s_transferChecks;

        public static void Init(Func<bool> downloadsWait, Func<bool> uploadsWait, Func<bool> downloadsNoWait, Func<bool> uploadsNoWait)
        {
            s_transferChecks = new[] { downloadsWait, uploadsWait, downloadsNoWait, uploadsNoWait };
        }
    }
}

namespace Autodesk.Navisworks.Gui.Common
{
    using System.Windows.Forms;

    /// The controls that edit options of a class; a TextBox for the others.
    public class ControlFactory
    {
        public enum eLevel
        {
            eBase
        }

        internal readonly Dictionary<string, Func<Control>> Makers = new Dictionary<string, Func<Control>>();

        internal Control Create(string optionClass)
        {
            Func<Control> make;
            return optionClass != null && Makers.TryGetValue(optionClass, out make) ? make() : new TextBox();
        }
    }

    public static class CustomControlGenerator
    {
        public static class CtrlGenT<T> where T : Control, new()
        {
            public static void AddControl(ControlFactory factory, string optionClass, ControlFactory.eLevel level)
            {
                factory.Makers[optionClass] = () => new T();
            }
        }
    }
}

namespace Autodesk.Navisworks.Gui.Common.OptionsEditor
{
    using System.Windows.Forms;
    using Autodesk.Navisworks.Gui.Interface;

    /// A dialog with a row for each option of a set: its user name and the control that edits it.
    public class OptionsEditorDlg : Form
    {
        private readonly LcUOptionSet m_set;
        private readonly Dictionary<string, Control> m_controls = new Dictionary<string, Control>();

        private OptionsEditorDlg(LcUOptionSet set, EditFlags flags)
        {
            m_set = set;
            Flags = flags;
            Width = 600;
            Height = 400;
        }

        public ControlFactory Factory { get; } = new ControlFactory();

        public EditFlags Flags { get; }

        public string Title
        {
            get { return Text; }
            set { Text = value; }
        }

        public static OptionsEditorDlg CreateDlg(string path, object owner, EditFlags flags, object site, object context)
        {
            return new OptionsEditorDlg(EditedSet(path), flags);
        }

        /// The set at path, for either editor to edit.
        internal static LcUOptionSet EditedSet(string path)
        {
            using (LcUOptionLock optionLock = new LcUOptionLock())
            {
                LcUOptionSet set = LcUOption.GetSet(path, optionLock);
                if (set == null)
                {
                    throw new ApplicationException("There are no options at \"" + path + "\"");
                }
                return set;
            }
        }

        /// The rows are made here, once the callers have registered their controls.
        protected override void OnLoad(EventArgs e)
        {
            TableLayoutPanel rows = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
            foreach (string name in m_set.Names)
            {
                Control control = Factory.Create(m_set.Store[name].Class);
                control.Name = name;
                control.Text = m_set.Store[name].Value;
                control.Dock = DockStyle.Fill;
                rows.Controls.Add(new Label { Text = m_set.UserName(name), AutoSize = true, UseMnemonic = false });
                rows.Controls.Add(control);
                m_controls[name] = control;
            }
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            Controls.Add(rows);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
            base.OnLoad(e);
        }

        /// On OK, writes each control's text back to its option.
        public NWDialogResult ShowModal()
        {
            if (ShowDialog() != DialogResult.OK)
            {
                return NWDialogResult.Cancel;
            }
            using (new LcUOptionLock())
            {
                foreach (KeyValuePair<string, Control> row in m_controls)
                {
                    m_set.Store[row.Key].Value = row.Value.Text;
                }
            }
            return NWDialogResult.OK;
        }
    }
}

namespace Autodesk.Navisworks.Gui.Common.View
{
    using System.Windows;
    using System.Windows.Controls;
    using Autodesk.Navisworks.Gui.Common.OptionsEditor;

    public static class DisplaySettings
    {
        public static string ImageSubDir = "images";
    }

    /// The WPF editor: a row for each option of a set, its user name and a TextBox.
    public class OptionsEditor : Window
    {
        private OptionsEditor(LcUOptionSet set)
        {
            Dictionary<string, TextBox> boxes = new Dictionary<string, TextBox>();
            StackPanel rows = new StackPanel();
            foreach (string name in set.Names)
            {
                DockPanel row = new DockPanel();
                row.Children.Add(new Label { Content = set.UserName(name), Width = 250 });
                row.Children.Add(boxes[name] = new TextBox { Text = set.Store[name].Value });
                rows.Children.Add(row);
            }
            Button ok = new Button { Content = "OK", IsDefault = true };
            Button cancel = new Button { Content = "Cancel", IsCancel = true };
            ok.Click += (sender, e) =>
            {
                using (new LcUOptionLock())
                {
                    foreach (KeyValuePair<string, TextBox> box in boxes)
                    {
                        set.Store[box.Key].Value = box.Value.Text;
                    }
                }
                WasOK = true;
                Close();
            };
            cancel.Click += (sender, e) => Close();
            rows.Children.Add(ok);
            rows.Children.Add(cancel);
            Content = new ScrollViewer { Content = rows };
            Width = 600;
            Height = 400;
        }

        public bool WasOK { get; private set; }

        public static OptionsEditor Create(string path, EditFlags flags)
        {
            return new OptionsEditor(OptionsEditorDlg.EditedSet(path));
        }
    }
}

namespace Autodesk.Navisworks.Gui.Interface
{
    public enum NWDialogResult
    {
        OK,
        Cancel
    }

    /// Starts a docking library that is not here: does nothing.
    public static class ControlInit
    {
        public static void Init()
        {
        }
    }
}

namespace Autodesk.Navisworks.Gui.Logic
{
    public static class LogDialog
    {
        public static string DialogLayoutFile;
    }
}

namespace Autodesk.Navisworks.Gui.Layout
{
    public static class Workspace
    {
        public static string FileExtension = ".xml";
    }
}
