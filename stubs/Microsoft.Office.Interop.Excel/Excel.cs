// Stand-in for Excel and its interop assembly (Microsoft.Office.Interop.Excel): there is no COM
// and no Excel here, and Excel is not rebuilt. Only the members that OperatingOffice calls are
// here, and they do what the Chinese Excel 2013 or later would, and no more:
// - a workbook is its file's bytes; no format is converted;
// - while the application is visible, each open book has its own top-level window, titled
//   "NAME - Excel", or "NAME [兼容模式] - Excel" for a .xls book; closing it closes the book.
// The windows are WinForms forms on one background thread that runs the message loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Forms = System.Windows.Forms;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFileFormat
    {
        xlExcel8 = 56
    }

    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1
    }

    public class Application
    {
        internal readonly List<Workbook> books = new List<Workbook>();     //打开的工作簿
        internal int newBooks;                                              //新建工作簿的编号
        private bool visible;

        public Application()
        {
            Workbooks = new Workbooks(this);
        }

        public Workbooks Workbooks { get; }

        public bool DisplayAlerts { get; set; } = true;

        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                foreach (Workbook book in books.ToArray())
                    book.UpdateWindow();
            }
        }

        public void Quit()
        {
            foreach (Workbook book in books.ToArray())
                book.Close(null, null, null);
        }
    }

    public class Workbooks
    {
        private readonly Application app;

        internal Workbooks(Application app)
        {
            this.app = app;
        }

        public Workbook Add(object Template)
        {
            app.newBooks++;
            return new Workbook(app, "工作簿" + app.newBooks, new byte[0], false);
        }

        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format,
            object Password, object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin,
            object Delimiter, object Editable, object Notify, object Converter, object AddToMru,
            object Local, object CorruptLoad)
        {
            return new Workbook(app, Filename, File.ReadAllBytes(Filename), true);
        }
    }

    public class Workbook
    {
        private readonly Application app;
        private readonly byte[] content;
        private bool saved;                     //是否已有文件
        private Forms.Form window;

        internal Workbook(Application app, string fullName, byte[] content, bool saved)
        {
            this.app = app;
            this.content = content;
            this.saved = saved;
            FullName = fullName;
            app.books.Add(this);
            UpdateWindow();
        }

        public string FullName { get; private set; }

        public string Name => FullName.Substring(FullName.LastIndexOfAny(new[] { '\\', '/' }) + 1);

        public void Save()
        {
            // A book never saved goes into the Documents folder.
            Write(saved ? FullName : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Name + ".xlsx"));
        }

        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword,
            object ReadOnlyRecommended, object CreateBackup, XlSaveAsAccessMode AccessMode,
            object ConflictResolution, object AddToMru, object TextCodepage, object TextVisualLayout,
            object Local)
        {
            Write((string)Filename);
        }

        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            app.books.Remove(this);
            UpdateWindow();
        }

        private void Write(string path)
        {
            File.WriteAllBytes(path, content);
            FullName = path;
            saved = true;
            UpdateWindow();
        }

        // Makes, retitles or closes the book's window, as the application and the book now stand.
        internal void UpdateWindow()
        {
            bool shown = app.Visible && app.books.Contains(this);
            string title = Name + (Path.GetExtension(Name).ToLowerInvariant() == ".xls" ? " [兼容模式]" : "") + " - Excel";
            if (!shown && window == null)
                return;
            WindowThread.Invoke(delegate
            {
                if (shown && window == null)
                {
                    window = new Forms.Form();
                    // Closed from outside, the window takes its book with it.
                    window.FormClosed += delegate
                    {
                        if (window != null)
                            app.books.Remove(this);
                        window = null;
                    };
                }
                if (window == null)
                    return;
                if (shown)
                {
                    window.Text = title;
                    window.Show();
                    Forms.Application.DoEvents();
                }
                else
                {
                    Forms.Form closing = window;
                    window = null;
                    closing.Close();
                }
            });
        }
    }

    // One background thread runs the windows' message loop, with no main form, for the process.
    internal static class WindowThread
    {
        private static Forms.Control marshal;

        internal static void Invoke(Forms.MethodInvoker action)
        {
            lock (typeof(WindowThread))
            {
                if (marshal == null)
                {
                    ManualResetEvent ready = new ManualResetEvent(false);
                    Thread thread = new Thread(delegate ()
                    {
                        Forms.Control control = new Forms.Control();
                        IntPtr handle = control.Handle;
                        marshal = control;
                        ready.Set();
                        Forms.Application.Run();
                    });
                    thread.IsBackground = true;
                    thread.Start();
                    ready.WaitOne();
                }
            }
            marshal.Invoke(action);
        }
    }
}
