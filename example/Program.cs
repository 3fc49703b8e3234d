using System;
using RegainElves_X.RegainElvesClass;

namespace Example
{
    // What a caller of GetHardInfo and OperatingOffice does. Arguments: an optional machine code
    // ("" for this machine's), then an optional workbook path (none for a new workbook).
    class Program
    {
        static void Main(string[] args)
        {
            string str_CodeMachine = args.Length > 0 ? args[0] : "";      //机器码
            string str_FileName = args.Length > 1 ? args[1] : "";         //工作簿路径

            GetHardInfo hardInfo = new GetHardInfo();
            hardInfo.GetRegistrationCode(str_CodeMachine);
            Console.WriteLine("Machine code:      " + hardInfo.str_MachineCode);
            Console.WriteLine("Registration code: " + hardInfo.str_RegisterCode);
            hardInfo.ReadRegistry();
            // ReadRegistry leaves str_dateTime null when no start day is stored, so TrialTerm
            // records a start day only on the first run.
            if (hardInfo.str_dateTime == null)
                hardInfo.TrialTerm();
            Console.WriteLine("Trial since:       " + hardInfo.str_dateTime);

            OperatingOffice office = new OperatingOffice();
            // With no path, SearchForm picks the first 工作簿 number that has no window, and
            // op_Office("") then creates that book.
            if (str_FileName == "")
                office.SearchForm("工作簿", " - Excel");
            office.op_Office(str_FileName);
            Console.WriteLine("Workbook:          " + office.fl_NamePath);
            Console.WriteLine("Window title:      " + office.GetTitelForm(office.ipr_HwndForm));
            Console.WriteLine("Window handle:     " + office.ipr_HwndForm);
            office.CloseFormByHandle(office.ipr_HwndForm);
            office.QuitOffice();
        }
    }
}
