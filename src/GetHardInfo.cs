/*
 * Builds a hardware-bound machine code and a registration code derived from it, and reads or
 * writes trial and activation values in the current user's registry. GetMachineCode calls GetBoard
 * and GetMacByWMI, which fill private fields with the first baseboard serial and the first
 * IP-enabled adapter's MAC. It then interleaves both strings into str_MachineCode.
 * GetRegistrationCode takes that code, or a passed-in one, and cuts five 4-character slices from
 * it. Each slice goes through CharToDigit into an integer, and DigitToChar turns that integer into
 * a base-32 text segment. ReadRegistry and TrialTerm only touch the public date and activation
 * fields.
 */
using System;
using System.Collections.Generic;

namespace RegainElves_X.RegainElvesClass
{
    class GetHardInfo
    {
        //变量设置   
        public string str_MachineCode;                 //机器码
        public string str_RegisterCode;                //注册码
        public string str_activateCode;                //激活码  
        public string str_Sequence;                     //激活序列
        public string str_dateTime;                         //试用时间
        /// <summary>
        /// Both are filled as side effects of GetBoard and GetMacByWMI and are read only by
        /// GetMachineCode, so those two must run first.
        /// </summary>
        string str_BoardID;                                    //芯片序列号
        string str_mac;                                             //MAC地址

        //查询BoardID  
        public void GetBoard()
        {
            System.Management.SelectQuery selectQuery = new System.Management.SelectQuery("SELECT * FROM Win32_BaseBoard");
            System.Management.ManagementObjectSearcher mygetBoard = new System.Management.ManagementObjectSearcher(selectQuery);
            System.Management.ManagementObjectCollection.ManagementObjectEnumerator getBoardEnum = mygetBoard.Get().GetEnumerator();
            // MoveNext is called once, so only the first Win32_BaseBoard instance returned by WMI
            // is used.
            getBoardEnum.MoveNext();
            System.Management.ManagementBaseObject getObjBoard = getBoardEnum.Current;
            //获取芯片序列号
            str_BoardID = getObjBoard.GetPropertyValue("SerialNumber").ToString();
        }

        //查询MAC地址 
        public void GetMacByWMI()
        {
            string str_NetWork = "";
            List<string> li_Mac = new List<string>();
            try
            {
                System.Management.ManagementClass myMc = new System.Management.ManagementClass("Win32_NetworkAdapterConfiguration");
                System.Management.ManagementObjectCollection myMoc = myMc.GetInstances();
                foreach (System.Management.ManagementObject managementObject in myMoc)
                {
                    // Adapters without IP enabled are skipped, so only active network
                    // configurations contribute a MAC.
                    if ((Boolean)managementObject["IPEnabled"])
                    {
                        str_NetWork = managementObject["MacAddress"].ToString();
                        li_Mac.Add(str_NetWork);
                    }
                }
                myMoc = null;
                myMc = null;
            }
            catch {}
            // The first IP-enabled adapter in WMI enumeration order supplies the MAC.
            str_NetWork = li_Mac[0];
            //去掉MAC地址的冒号  
            str_mac = NewString(str_NetWork);
        }

        //去除MAC地址的冒号
        public string NewString(string s)
        {
            // Drops every ':' and keeps all other characters in order, for example "00:1A:2B"
            // becomes "001A2B".
            int length = s.Length;
            string result = string.Empty;
            for (int i = 0; i < length; i++)
            {
                if (s[i] != ':')
                    result += s[i].ToString();
            }
            return result;
        }

        //计算机器码
        public void GetMachineCode()
        {
            string str_MixCode = string.Empty;      //机器码存储变量
            GetBoard();
            GetMacByWMI();
            // The result alternates characters taken from the end of each string, board first,
            // then appends the rest of the longer string, also read backwards. For board "AB" and
            // MAC "1234" the mixed text is "B4A321".
            int intLenBoard = str_BoardID.Length;    //BoardID长度
            int intLenMac = str_mac.Length;              //MAC地址长度
            int intMixMode;                                         //混合模式截止值
            bool blBoardLonger;                                         //选择前10个字符混合规则
            // The mix phase covers 2*shorter+1 loop steps. With "AB" and "1234", intMixMode is 5
            // and the MAC is treated as the longer string, as it also is on equal lengths.
            if (intLenBoard > intLenMac) //MixMode混合模式
            {
                intMixMode = intLenMac * 2 + 1;
                blBoardLonger = true;
            }
            else
            {
                intMixMode = intLenBoard * 2 + 1;
                blBoardLonger = false;
            }
            int intLenBoth = str_BoardID.Length + str_mac.Length;
            int intIndexMac = 0, intIndexBoard = 0;
            // Runs B+M+1 times, and step 0 emits nothing, so exactly B+M characters are produced.
            // With equal lengths the tail branch is never reached.
            for (int i = 0; i <= intLenBoth; i++)
            {
                // Tail phase: after the mix, the longer string's index already equals the shorter
                // length, so it continues backwards from there. In the example, steps 5 and 6 add
                // '2' then '1'.
                if (i >= intMixMode)
                {
                    if (blBoardLonger)
                    {
                        intIndexBoard++;
                        str_MixCode += str_BoardID[str_BoardID.Length - intIndexBoard].ToString();
                    }
                    else
                    {
                        intIndexMac++;
                        str_MixCode += str_mac[str_mac.Length - intIndexMac].ToString();
                    }
                    continue;
                }
                else
                {
                    // Odd steps take the next board character from the end. Setting intIndexBoard
                    // to intIndexMac+1 keeps both indexes equal after intIndexMac is incremented.
                    if (i == 2 * intIndexMac + 1)
                    {
                        intIndexBoard = intIndexMac + 1;
                        str_MixCode += str_BoardID[str_BoardID.Length - intIndexBoard].ToString();
                        intIndexMac++;
                    }
                    // Even steps, except step 0, take the MAC character at the same distance from
                    // the end as the board character just added.
                    if (i == 2 * intIndexMac && i != 0)
                        str_MixCode += str_mac[str_mac.Length - intIndexMac].ToString();
                    continue;
                }
            }
            // The "X_" prefix is stripped again in GetRegistrationCode before any slicing.
            str_MachineCode = "X_" + str_MixCode;
        }

        //计算注册码 
        public void GetRegistrationCode(string str_CodeMachine)
        {
            string str_Pan1 = "", str_Pan2 = "", str_Pan3 = "", str_Pan4 = "", str_Pan5 = "",
                        str_Pan6 = "", str_Charact = "";
            // An empty argument means the code is computed from this machine's hardware instead.
            if (str_CodeMachine != "")   //传入的机器码
                str_MachineCode = str_CodeMachine;
            else                              //计算机来的机器码
            {
                GetMachineCode();
            }
            // TrimStart removes every leading 'X' or '_' character, not only the two-character
            // prefix.
            str_Charact = str_MachineCode.TrimStart(new char[] { 'X', '_' });                //去除重复生成字母  
            //重组字符串
            str_Pan1 = str_Charact.Substring(0, str_Charact.Length / 6) + "E";
            str_Pan2 = str_Charact.Substring(str_Charact.Length / 6, str_Charact.Length / 6) + "X";
            str_Pan3 = str_Charact.Substring((str_Charact.Length / 6) * 2, str_Charact.Length / 6) + "C";
            str_Pan4 = str_Charact.Substring((str_Charact.Length / 6) * 3, str_Charact.Length / 6) + "E";
            str_Pan5 = str_Charact.Substring((str_Charact.Length / 6) * 4, str_Charact.Length / 6) + "L";
            str_Pan6 = str_Charact.Substring((str_Charact.Length / 6) * 5, str_Charact.Length - (str_Charact.Length / 6) * 5);

            string str_Total = str_Pan1 + str_Pan2 + str_Pan3 + str_Pan4
                                            + str_Pan5 + str_Pan6;             //重新赋值（防止str_Pan5和str_pan6的长度不足4位）         
            // Five 4-character windows start 2 characters before each sixth of str_Total. For
            // length 29, they start at indexes 2, 7, 12, 17 and 22.
            int intlength = str_Total.Length;
            //分割字符串
            str_Pan1 = str_Total.Substring(intlength / 6 - 2, 4);                //每段取四个字符             
            str_Pan2 = str_Total.Substring(intlength * 2 / 6 - 2, 4);
            str_Pan3 = str_Total.Substring(intlength * 3 / 6 - 2, 4);
            str_Pan4 = str_Total.Substring(intlength * 4 / 6 - 2, 4);
            str_Pan5 = str_Total.Substring(intlength * 5 / 6 - 2, 4);

            // Each slice becomes 8 decimal digits, two per character. The largest, "35353535",
            // still fits in an int for int.Parse.
            string str_OneDigit = "", str_TwoDigit = "", str_ThreeDigit = "", str_FourDigit = "", str_FiveDigit = "";
            //循环变换字母对应为数字             
            for (int i = 0; i < 4; i++)
            {
                str_OneDigit += CharToDigit(str_Pan1[i]);
                str_TwoDigit += CharToDigit(str_Pan2[i]);
                str_ThreeDigit += CharToDigit(str_Pan3[i]);
                str_FourDigit += CharToDigit(str_Pan4[i]);
                str_FiveDigit += CharToDigit(str_Pan5[i]);
            }
            //字符转化成数字
            int int_FirDig = int.Parse(str_OneDigit);           //取得第一段数字注册码
            int int_SecDig = int.Parse(str_TwoDigit);            //取得第二段数字注册码
            int int_ThiDig = int.Parse(str_ThreeDigit);         //取得第三段数字注册码
            int int_FouDig = int.Parse(str_FourDigit);          //取得第四段数字注册码
            int int_FivDig = int.Parse(str_FiveDigit);           //取得第五段数字注册码

            //以下转换正式注册码
            str_Pan1 = "";
            str_Pan2 = "";
            str_Pan3 = "";
            str_Pan4 = "";
            str_Pan5 = "";
            //转换为32进制
            int int_ValDig = int_FirDig;
            // Emits base-32 digits least significant first until the quotient drops below 32. The
            // quotient is then appended and a '0' is prefixed if the loop stopped before its
            // fourth pass. For example, 1020304 gives "G", "C", "4", then "Y", producing "0GC4Y".
            for (int i = 0; i < 4; i++)       //第一段转码          
            {
                int int_Tran = int_ValDig % 32;
                int_ValDig = int_ValDig / 32;
                str_Pan1 += DigitToChar(int_Tran);
                // Breaking at pass i yields i+2 digits, plus the '0' when i<3. If the quotient
                // never drops below 32, the segment has just the four remainders.
                if (int_ValDig < 32)
                {
                    str_Pan1 += DigitToChar(int_ValDig);
                    if (i < 3)                                  //补位计算
                        str_Pan1 = "0" + str_Pan1;
                    break;
                }
            }
            int_ValDig = int_SecDig;
            for (int i = 0; i < 4; i++)         //第二段转码
            {
                int int_Tran = int_ValDig % 32;
                int_ValDig = int_ValDig / 32;
                str_Pan2 += DigitToChar(int_Tran);
                if (int_ValDig < 32)
                {
                    str_Pan2 += DigitToChar(int_ValDig);
                    if (i < 3)                                  //补位计算 
                        str_Pan2 = "0" + str_Pan2;
                    break;
                }
            }
            int_ValDig = int_ThiDig;
            for (int i = 0; i < 4; i++)          //第三段转码
            {
                int int_Tran = int_ValDig % 32;
                int_ValDig = int_ValDig / 32;
                str_Pan3 += DigitToChar(int_Tran);
                if (int_ValDig < 32)
                {
                    str_Pan3 += DigitToChar(int_ValDig);
                    if (i < 3)                                   //补位计算
                        str_Pan3 = "0" + str_Pan3;
                    break;
                }
            }
            int_ValDig = int_FouDig;
            for (int i = 0; i < 4; i++)            //第四段转码
            {
                int int_Tran = int_ValDig % 32;
                int_ValDig = int_ValDig / 32;
                str_Pan4 += DigitToChar(int_Tran);
                if (int_ValDig < 32)
                {
                    str_Pan4 += DigitToChar(int_ValDig);
                    if (i < 3)                                    //补位计算
                        str_Pan4 = "0" + str_Pan4;
                    break;
                }
            }
            // The fifth segment is encoded the same way. The finished code joins the segments in
            // the order 3, 1, 5, 4, 2, separated by hyphens.
            int_ValDig = int_FivDig;
            for (int i = 0; i < 4; i++)            //第五段转码
            {
                int int_Tran = int_ValDig % 32;
                int_ValDig = int_ValDig / 32;
                str_Pan5 += DigitToChar(int_Tran);
                if (int_ValDig < 32)
                {
                    str_Pan5 += DigitToChar(int_ValDig);
                    if (i < 3)                                   //补位计算
                        str_Pan5 = "0" + str_Pan5;
                    break;
                }
            }

            //注册码重组         
            str_RegisterCode = str_Pan3 + "-" + str_Pan1 + "-" +
                        str_Pan5 + "-" + str_Pan4 + "-" + str_Pan2;
        }
        //字母转化数字           
        private string str_Dig = "";              //数字变量存储器
        /// <summary>
        /// Maps '0'..'9' to "00".."09" and 'A'..'Z' to "10".."35". The result is always two digits,
        /// so four characters form an 8-digit number.
        /// </summary>
        public string CharToDigit(char str_Char)
        {
            // The checks are independent ifs, not an else chain, so the last match sets str_Dig.
            // Each character matches at most one of them.
            if (str_Char == '0') str_Dig = "00";
            if (str_Char == '1') str_Dig = "01";
            if (str_Char == '2') str_Dig = "02";
            if (str_Char == '3') str_Dig = "03";
            if (str_Char == '4') str_Dig = "04";
            if (str_Char == '5') str_Dig = "05";
            if (str_Char == '6') str_Dig = "06";
            if (str_Char == '7') str_Dig = "07";
            if (str_Char == '8') str_Dig = "08";
            if (str_Char == '9') str_Dig = "09";

            if (str_Char == 'A') str_Dig = "10";
            if (str_Char == 'B') str_Dig = "11";
            if (str_Char == 'C') str_Dig = "12";
            if (str_Char == 'D') str_Dig = "13";
            if (str_Char == 'E') str_Dig = "14";
            if (str_Char == 'F') str_Dig = "15";
            if (str_Char == 'G') str_Dig = "16";
            if (str_Char == 'H') str_Dig = "17";
            if (str_Char == 'I') str_Dig = "18";
            if (str_Char == 'J') str_Dig = "19";
            if (str_Char == 'K') str_Dig = "20";
            if (str_Char == 'L') str_Dig = "21";
            if (str_Char == 'M') str_Dig = "22";
            if (str_Char == 'N') str_Dig = "23";
            if (str_Char == 'O') str_Dig = "24";
            if (str_Char == 'P') str_Dig = "25";
            if (str_Char == 'Q') str_Dig = "26";
            if (str_Char == 'R') str_Dig = "27";
            if (str_Char == 'S') str_Dig = "28";
            if (str_Char == 'T') str_Dig = "29";
            if (str_Char == 'U') str_Dig = "30";
            if (str_Char == 'V') str_Dig = "31";
            if (str_Char == 'W') str_Dig = "32";
            if (str_Char == 'X') str_Dig = "33";
            if (str_Char == 'Y') str_Dig = "34";
            if (str_Char == 'Z') str_Dig = "35";

            return str_Dig;
        }
        //数字转化字母
        private string str_Char = "";                 //字母变量存储器
        /// <summary>
        /// Maps 0..31 onto a 32-symbol alphabet of digits and letters that leaves out I, O, Q and
        /// Z.
        /// </summary>
        public string DigitToChar(int int_Digit)
        {
            switch (int_Digit)
            {
                case 0: str_Char = "0"; break;
                case 1: str_Char = "1"; break;
                case 2: str_Char = "2"; break;
                case 3: str_Char = "3"; break;
                case 4: str_Char = "4"; break;
                case 5: str_Char = "5"; break;
                case 6: str_Char = "6"; break;
                case 7: str_Char = "7"; break;
                case 8: str_Char = "8"; break;
                case 9: str_Char = "9"; break;
                case 10: str_Char = "A"; break;
                case 11: str_Char = "B"; break;
                case 12: str_Char = "C"; break;
                case 13: str_Char = "D"; break;
                case 14: str_Char = "E"; break;
                case 15: str_Char = "F"; break;
                case 16: str_Char = "G"; break;
                case 17: str_Char = "H"; break;
                case 18: str_Char = "J"; break;
                case 19: str_Char = "K"; break;
                case 20: str_Char = "L"; break;
                case 21: str_Char = "M"; break;
                case 22: str_Char = "N"; break;
                case 23: str_Char = "P"; break;
                case 24: str_Char = "R"; break;
                case 25: str_Char = "S"; break;
                case 26: str_Char = "T"; break;
                case 27: str_Char = "U"; break;
                case 28: str_Char = "V"; break;
                case 29: str_Char = "W"; break;
                case 30: str_Char = "X"; break;
                case 31: str_Char = "Y"; break;
            }
            return str_Char;
        }
        //读取注册表中注册码
        public void ReadRegistry()
        {
            try
            {
                Microsoft.Win32.RegistryKey myKey = Microsoft.Win32.Registry.CurrentUser;
                Microsoft.Win32.RegistryKey myKeyCom = 
                            myKey.OpenSubKey("SOFTWARE\\LorraNex\\ExcelBackupTool", false);
                // Unlike the next two reads, this one has no null-conditional, so a missing subkey
                // or StartRunDay value throws into the catch below.
                str_dateTime = myKeyCom.GetValue("StartRunDay").ToString();    //试用日期
                str_activateCode = myKeyCom.GetValue("RegistryCode")?.ToString();             //激活码
                str_Sequence = myKeyCom.GetValue("SerialNumber")?.ToString();                      //激活序列
                myKey.Close();
                myKey.Dispose();
            }
            catch
            {
                // Whatever was read before the failure stays, and any field that is still empty is
                // normalised to null.
                if (string.IsNullOrEmpty(str_dateTime)) str_dateTime = null;
                if (string.IsNullOrEmpty(str_activateCode)) str_activateCode = null;
                if (string.IsNullOrEmpty(str_Sequence)) str_Sequence = null;
            }
        }

        //试用期限
        public void TrialTerm()
        {
            // Stores today's date as a culture-formatted string. Registry.SetValue creates the key
            // under HKEY_CURRENT_USER if it does not exist yet.
            str_dateTime = DateTime.Today.ToString();
            Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\LorraNex\\ExcelBackupTool",
                                                                                    "StartRunDay", str_dateTime);
        }
    }
}
