/*
 * Drives OperatingOffice against Excel's workbooks and their WinForms windows, which need an X
 * server. xUnit runs one class's tests one after another, so their windows never meet. Each test
 * gets a fresh temporary folder holding a.xlsx and a fresh OperatingOffice. Dispose quits that
 * office's Excel before deleting the folder, so no window still holds a book there.
 */
using System;
using System.IO;
using Microsoft.Office.Interop.Excel;
using RegainElves_X.RegainElvesClass;
using Xunit;

namespace Tests
{
    // Excel's books and windows, under the X server: one class, so that they run one at a time.
    public class OfficeWindowTests : IDisposable
    {
        /// <summary>
        /// The bytes of every test book; saves copy a book's bytes unchanged, so saved files are
        /// compared with these.
        /// </summary>
        private static readonly byte[] Book = { 0x50, 0x4B, 0x03, 0x04 };
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string bookA;
        private readonly OperatingOffice office = new OperatingOffice();

        public OfficeWindowTests()
        {
            Directory.CreateDirectory(dir);
            bookA = Path.Combine(dir, "a.xlsx");
            File.WriteAllBytes(bookA, Book);
        }

        public void Dispose()
        {
            office.QuitOffice();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void OpenShowsTheBookInItsWindow()
        {
            office.op_Office(bookA);
            Assert.Equal(bookA, office.fl_NamePath);
            Assert.Equal("a.xlsx - Excel", office.str_TitleForm);
            Assert.NotEqual(IntPtr.Zero, office.ipr_HwndForm);
            // Looking the window up by its title must find the same handle that op_Office stored.
            Assert.Equal(office.ipr_HwndForm, office.GetHangleForm("a.xlsx - Excel"));
            Assert.Equal("a.xlsx - Excel", office.GetTitelForm(office.ipr_HwndForm));
        }

        [Fact]
        public void TitlesFollowTheExtensionAndTheVersion()
        {
            // An empty path leaves the title unset; a .xls name adds the compatibility tag unless
            // the Office version is Office2003.
            office.ReadFileName("");
            Assert.Null(office.str_TitleForm);
            office.ReadFileName("/books/b.xls");
            Assert.Equal("b.xls [兼容模式] - Excel", office.str_TitleForm);
            office.str_OfficeVer = "Office2003";
            office.ReadFileName("/books/b.xls");
            Assert.Equal("b.xls - Excel", office.str_TitleForm);
            Assert.Null(office.GetTitelForm(IntPtr.Zero));
        }

        [Fact]
        public void NewBookTakesTheFirstNumberWithNoWindow()
        {
            // "工作簿1.xlsx - Excel" and "工作簿2 - Excel" are there, so the new book is 工作簿3.
            string first = Path.Combine(dir, "工作簿1.xlsx");
            File.WriteAllBytes(first, Book);
            OperatingOffice other = new OperatingOffice();
            Application excel = new Application();
            excel.Visible = true;
            try
            {
                // Book 1 is made and closed, so its window is gone, and book 2 stays open. The
                // other OperatingOffice then shows 工作簿1.xlsx from dir in a window of its own.
                excel.Workbooks.Add(null).Close(null, null, null);
                excel.Workbooks.Add(null);
                other.op_Office(first);
                office.SearchForm("工作簿", " - Excel");
                Assert.EndsWith("工作簿3.xlsx", office.fl_NamePath);
                office.op_Office("");
                Assert.True(File.Exists(office.fl_NamePath));
                Assert.Equal("工作簿3.xlsx - Excel", office.str_TitleForm);
                Assert.Equal(office.GetHangleForm("工作簿3.xlsx - Excel"), office.ipr_HwndForm);
                Assert.NotEqual(IntPtr.Zero, office.ipr_HwndForm);
            }
            finally
            {
                excel.Quit();
                other.QuitOffice();
                // Deleted by full path, since the test checks only how the name ends.
                File.Delete(office.fl_NamePath);
            }
        }

        [Fact]
        public void SaveFileWritesXlsxAndXlsOnly()
        {
            office.op_Office(bookA);
            office.SaveFile(Path.Combine(dir, "b.xls"));
            office.SaveFile(Path.Combine(dir, "c.xlsx"));
            // Only the .xls and .xlsx saves write a file, and DisplayAlerts is back on after each
            // save.
            office.SaveFile(Path.Combine(dir, "d.txt"));
            Assert.Equal(Book, File.ReadAllBytes(Path.Combine(dir, "b.xls")));
            Assert.Equal(Book, File.ReadAllBytes(Path.Combine(dir, "c.xlsx")));
            Assert.False(File.Exists(Path.Combine(dir, "d.txt")));
            Assert.True(office.excelApp.DisplayAlerts);

            // An empty path saves the book where it now is.
            File.Delete(Path.Combine(dir, "c.xlsx"));
            // The book's path is now c.xlsx, the last place it was saved to.
            office.SaveFile("");
            Assert.True(File.Exists(Path.Combine(dir, "c.xlsx")));

            // A save that fails tells the caller so, and turns the alerts back on.
            Assert.ThrowsAny<Exception>(() => office.SaveFile(Path.Combine(dir, "none", "e.xlsx")));
            Assert.ThrowsAny<Exception>(() => office.SaveFile(Path.Combine(dir, "none", "e.xls")));
            Assert.True(office.excelApp.DisplayAlerts);
            // With dir gone the book's own path cannot be written either; dir is made again so
            // that Dispose can delete it.
            Directory.Delete(dir, true);
            Assert.ThrowsAny<Exception>(() => office.SaveFile(""));
            Directory.CreateDirectory(dir);
        }

        [Fact]
        public void QuitOfficeClosesTheBookAndItsWindow()
        {
            office.op_Office(bookA);
            office.QuitOffice();
            // A zero handle for the title shows that no window has it any more.
            Assert.Equal(IntPtr.Zero, office.GetHangleForm("a.xlsx - Excel"));
        }

        [Fact]
        public void CloseFormByHandleClosesTheWindow()
        {
            office.op_Office(bookA);
            office.CloseFormByHandle(office.ipr_HwndForm);
            Assert.Equal(IntPtr.Zero, office.GetHangleForm("a.xlsx - Excel"));
        }
    }
}
