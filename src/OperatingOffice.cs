/*
 * Drives Excel through COM interop and tracks its main window through Win32 calls. op_Office
 * creates excelApp and either opens a file or adds a workbook. That sets excelBook, which SaveFile
 * and QuitOffice need later. ReadFileName and SearchForm build the expected window caption, and
 * FindWindow turns it into ipr_HwndForm. Both read str_OfficeVer, so GetOfficeVersion should run
 * first for captions and extensions to match the installed Excel. CloseFormByHandle posts a close
 * message to a window found this way.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using Microsoft.Office.Interop.Excel;
using System.IO;
using Microsoft.Win32;
using RegainElves_X.RegainElvesClass;

namespace RegainElves_X.RegainElvesClass
{
    public class OperatingOffice
    {
        /// <summary>
        /// The ANSI entry point is used. Only integer arguments are passed, so character set does
        /// not affect the call.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessageA")]
        public static extern int SendMessage
            (
                IntPtr hwnd,   //表单句柄
                int wMsg,      //消息
                int wParam,    //系统定义
                int lParam     //系统定义
        );
        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("User32.dll", EntryPoint = "GetWindowText", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int GetWindowText(IntPtr hWnd,
                                                                                out STRINGBUFFER text,
                                                                                int nMaxCount);
        public delegate bool EnumWindowsProc(System.IntPtr p_Handle, int p_Param);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct STRINGBUFFER
        {
            /// <summary>
            /// Reserves 512 characters inline for the window text. GetTitelForm asks for at most
            /// 256 of them.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 0x200)]
            public string szText;
        }

        private object Nothing = Missing.Value;
        public Application excelApp;          //excel对象库变量
        private Microsoft.Office.Interop.Excel.Workbook excelBook;
        /// <summary>
        /// Set by SearchForm to a path in the Documents folder and used by op_Office to save a new
        /// workbook. ReadFileName replaces it with the workbook's full name.
        /// </summary>
        public string fl_NamePath;                           //文件路径标记
        public string str_TitleForm;                               //EXCEL 表单标题文件名
        /// <summary>
        /// "Office2003" or empty, as set by GetOfficeVersion. It selects .xls versus .xlsx and
        /// whether the compatibility-mode caption is expected.
        /// </summary>
        public string str_OfficeVer;                                //office版本  xls的格式转换用
        /// <summary>
        /// Written by op_Office, GetHangleForm and SearchForm. It stays IntPtr.Zero when no window
        /// carries the expected caption.
        /// </summary>
        public IntPtr ipr_HwndForm;                          //表单句柄
        private object format;                                              //格式转换存储变量
        private object ob_CellValue;
        private object ob_lastCellValue;

        /// <summary>
        /// Win32 close-window message value sent by CloseFormByHandle.
        /// </summary>
        private const int WM_CLOSE = 0x0010;        //关闭表单信号量

        //操作excel     
        public void op_Office(string str_FileName)
        {
            excelApp = new Application();               //创建对象
            excelApp.Visible = true;                             //使打开的excel文档可见
            // An empty name creates a new workbook and saves it at fl_NamePath at once. If that
            // path is empty, SaveFile falls back to a plain Save.
            if (str_FileName == "")
            {
                excelBook = excelApp.Workbooks.Add(Missing.Value);   //打开新excel文雏并选择新建vv
             SaveFile(fl_NamePath);
            }
            else
            {
                //打开excel文件
                object missing= Missing.Value;
                excelBook = excelApp.Workbooks.Open(str_FileName, missing, missing,
                                                                        missing, missing, missing,
                                                                        missing, missing, missing,
                                                                        missing, missing, missing,
                                                                        missing, missing, missing);
            }
            // The caption is rebuilt from the workbook's own name, so the handle lookup below
            // matches what Excel displays.
            ReadFileName("");
            //获取窗口句柄
            ipr_HwndForm = FindWindow(null, str_TitleForm);
        }

        //获取标题文件全名
        public void ReadFileName(string str_FileName)
        {
            // With an empty argument the name comes from excelBook, which therefore must already
            // exist.
            try
            {
                string fileName;
                if (string.IsNullOrEmpty(str_FileName))
                {
                    fileName = excelBook.Name;              //文件名
                    fl_NamePath = excelBook.FullName;           //文件全名
                }
                else
                {
                    fl_NamePath = str_FileName;                      //文件全名
                    fileName = Path.GetFileName(fl_NamePath);   //文件名
                }

                // Newer Excel shows .xls files in compatibility mode, so "a.xls" is expected as
                // "a.xls [兼容模式] - Excel", while "a.xlsx" is expected as "a.xlsx - Excel".
                if (Path.GetExtension(fileName) == ".xls" && str_OfficeVer != "Office2003")
                    str_TitleForm = fileName + " [兼容模式] - Excel";
                else
                    str_TitleForm = fileName + " - Excel";
            }
            catch 
            {
                // Any failure, such as excelBook not yet set, leaves no caption to search for.
                str_TitleForm = null;
            }
        }

        //关闭Office文件
        public void QuitOffice()
        {
            // Closing and quitting are tried separately, so a failed close still lets Excel quit.
            try
            {
                excelBook.Close(Missing.Value, Missing.Value, Missing.Value);
            }
            catch
            {

            }
            try
            {
                excelApp.Quit();
            }
            catch
            {

            }
        }
        //保存文件
        public void SaveFile(string OfficeFileName)
        {
            // Alerts are turned off so SaveAs overwrites without a prompt. Every exit, including
            // rethrows, turns them back on.
            excelApp.DisplayAlerts = false;                     //取消覆盖提醒
            if (!string.IsNullOrEmpty(OfficeFileName))
            {
                string fileExtend = Path.GetExtension(OfficeFileName);      //文件后缀名
                // .xlsx uses Excel's default format. Any extension other than .xlsx or .xls saves
                // nothing.
                if (fileExtend == ".xlsx")
                {
                    try
                    {
                        excelBook.SaveAs(OfficeFileName, Missing.Value, null, null, false, false,
                                                XlSaveAsAccessMode.xlNoChange, null, null, null, null, null);
                    }
                    catch
                    {
                        excelApp.DisplayAlerts = true;                     //打开覆盖提醒
                        throw;
                    }
                }

                if (fileExtend == ".xls")
                {
                    //兼容Excel2003文件格式
                    try
                    {
                        // xlExcel8 writes the older binary workbook format that the .xls extension
                        // expects.
                        format = XlFileFormat.xlExcel8;
                        excelBook.SaveAs(OfficeFileName, format, null, null, false, false,
                                                XlSaveAsAccessMode.xlNoChange, null, null, null, null, null);
                    }
                    catch
                    {
                        excelApp.DisplayAlerts = true;                     //打开覆盖提醒
                        throw;
                    }
                }
            }
            else
            {
                try
                {
                    // With no target path the workbook is saved to its current location.
                    excelBook.Save();
                }
                catch
                {
                    excelApp.DisplayAlerts = true;                     //打开覆盖提醒
                    throw;
                }
            }
            excelApp.DisplayAlerts = true;                     //打开覆盖提醒
        }

        //读取Office版本
        public string GetOfficeVersion()
        {
            RegistryKey key = Registry.LocalMachine;                              //获取本机注册表信息
            RegistryKey rk = key.OpenSubKey("Software\\Microsoft\\Office");       //注册表子项

            // rk is null when Office has no key under HKLM, which reads as no subkeys.
            string[] names = rk == null ? new string[0] : rk.GetSubKeyNames();         //取得Office版本

            foreach (string str in names)                                                       //遍历Office版本
            {
                // Only subkey "11.0" marks Office 2003, and the break keeps later subkeys from
                // resetting it. With no subkeys at all, the earlier value is returned unchanged.
                if (str == "11.0")
                {
                    str_OfficeVer = "Office2003";
                    break;
                }
                else
                {
                    str_OfficeVer = "";
                }
            }

            if (rk != null)
                rk.Close();
            key.Close();
            key.Dispose();                                                                                      //释放资源
            return str_OfficeVer;
        }

        #region //备份状态
        public bool bl_sheetChange;                //标记excel执行Insert/Delete命令的状态
        public void BackupStatus()
        {
            bl_sheetChange = false;
        }
        #endregion

        //获取表单标题
        public string GetTitelForm(IntPtr hWnd)
        {
            STRINGBUFFER text = new STRINGBUFFER();  //定义string参数

            // GetWindowText is capped at 256 characters, within the 512-character buffer.
            GetWindowText(hWnd, out text, 0x100);

            // The caption is kept only if it looks like an Excel window. Otherwise it is cleared
            // to null.
            if (text.szText.IndexOf(" - Excel") >= 0)
                str_TitleForm = text.szText;
            else
                str_TitleForm = null;

            return str_TitleForm;
        }

        //获取窗口句柄
        public IntPtr GetHangleForm(string lpWindowName)
        {
            ipr_HwndForm = FindWindow(null, lpWindowName);
            return ipr_HwndForm;
        }

        //寻找新建表单句柄
        public void SearchForm(string NewFormName, string attribute)
        {
            // i grows by one each pass along with j, so the condition stays true and only the
            // break ends the loop. Each pass tries the next number from 1 upward.
            for (int i = 2, j = 1; j <= i; j++)         //新建表单标题数字研究
            {
                i++;                                                  //考虑表单连续被删除的情况
                // Without an extension this caption matches an unsaved workbook. For example,
                // "Book" with attribute " - Excel" probes "Book1 - Excel" and "Book1.xlsx -
                // Excel".
                string str_WindowForm = NewFormName + j.ToString() + attribute;        //查询的表单标题
                if (str_OfficeVer != "Office2003")                     //判断Excel版本
                {
                    str_TitleForm = NewFormName + j.ToString() + ".xlsx" + attribute;  //表单标题(兼容模式)
                    fl_NamePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) +
                                                "\\" + NewFormName + j.ToString() + ".xlsx";
                }
                else
                {
                    str_TitleForm = NewFormName + j.ToString() + ".xls" + attribute;  //表单标题(兼容模式)
                    fl_NamePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) +
                                                "\\" + NewFormName + j.ToString() + ".xls";
                }
                IntPtr ipr_ID = FindWindow(null, str_WindowForm);          //表单自动保存句柄
                ipr_HwndForm = FindWindow(null, str_TitleForm);            //寻找表单句柄
                // Stops at the first number where neither caption is open. fl_NamePath and
                // str_TitleForm are then left naming that free workbook.
                if (ipr_HwndForm == IntPtr.Zero && ipr_ID == IntPtr.Zero)                                    //判断表单是否存在
                    break;
            }
        }

        //关闭窗体
        public void CloseFormByHandle(IntPtr hwnd_form)
        {
            //关闭窗体
            SendMessage(hwnd_form, WM_CLOSE, 0, 0);
        }
    }
}
