/*
 * Compares two strings with an operator given as text (=, ==, >, >=, <, <=, <> or !=), choosing
 * the kind of comparison from the values. Compare tries System.Version first, then whole numbers
 * of plain digits, and falls back to String.Compare; an unknown operator makes every comparison
 * false.
 */
using System;

namespace Autorun.Tool
{
    class CompareEx
    {
        public static bool Compare(string value1, string logic, string value2)
        {
            // Version needs at least two parts, so 1.2 and 1.10 compare as versions (1.2 is
            // smaller), while 10 and 9 fail this test and go on to the numeric branch.
            if (IsVersion(value1) && IsVersion(value2))
            {
                return CompareVersion(value1, logic, value2);
            }
            else if (IsNumber(value1) && IsNumber(value2))
            {
                // An empty string counts as a number but Convert.ToInt32 rejects it, and values
                // beyond int range overflow; both exceptions are swallowed so the strings are
                // compared as text instead.
                try
                {
                    int ivalue1 = Convert.ToInt32(value1);
                    int ivalue2 = Convert.ToInt32(value2);
                    return CompareNum(ivalue1, logic, ivalue2);
                }catch{}
            }
            
            return CompareStr(value1, logic, value2);
        }



        private static bool CompareStr(string value1, string logic, string value2)
        {
            // String.Compare is culture-sensitive, so text order follows the current culture;
            // compared as text, 10 would sort before 9.
            int com = String.Compare(value1, value2);

            if (logic == "=" || logic == "==")
            {
                if (com == 0)
                {
                    return true;
                }
            }
            if (logic == ">")
            {
                if (com > 0)
                {
                    return true;
                }
            }
            if (logic == ">=")
            {
                if (com >= 0)
                {
                    return true;
                }
            }
            if (logic == "<")
            {
                if (com < 0)
                {
                    return true;
                }
            }
            if (logic == "<=")
            {
                if (com <= 0)
                {
                    return true;
                }
            }
            if (logic == "<>"  || logic == "!=")
            {
                if (com != 0)
                {
                    return true;
                }
            }
            return false;
        }


        private static bool CompareNum(int value1, string logic, int value2)
        {
            if (logic == "=" || logic == "==")
            {
                if (value1 == value2)
                {
                    return true;
                }
            }
            if (logic == ">")
            {
                if (value1 > value2)
                {
                    return true;
                }
            }
            if (logic == ">=")
            {
                if (value1 >= value2)
                {
                    return true;
                }
            }
            if (logic == "<")
            {
                if (value1 < value2)
                {
                    return true;
                }
            }
            if (logic == "<=")
            {
                if (value1 <= value2)
                {
                    return true;
                }
            }
            if (logic == "<>" || logic == "!=")
            {
                if (value1 != value2)
                {
                    return true;
                }
            }
            return false;
        }


        private static bool CompareVersion(string value1, string logic, string value2)
        {
            // Both strings already parsed in IsVersion, so these constructors do not throw here.
            // Unspecified parts count as lower than zero, so 1.2 is less than 1.2.0.
            Version version1 = new Version(value1);
            Version version2 = new Version(value2);

            if (logic == "=" || logic == "==")
            {
                if (version1 == version2)
                {
                    return true;
                }
            }
            if (logic == ">")
            {
                if (version1 > version2)
                {
                    return true;
                }
            }
            if (logic == ">=")
            {
                if (version1 >= version2)
                {
                    return true;
                }
            }
            if (logic == "<")
            {
                if (version1 < version2)
                {
                    return true;
                }
            }
            if (logic == "<=")
            {
                if (version1 <= version2)
                {
                    return true;
                }
            }
            if (logic == "<>" || logic == "!=")
            {
                if (version1 != version2)
                {
                    return true;
                }
            }
            return false;
        }


        private static bool IsNumber(string value)
        {
            // True for an empty string, since no character fails the check; Char.IsDigit also
            // accepts non-ASCII digits, which Convert.ToInt32 later rejects.
            bool result = true;
            foreach (char ch in value)
            {
                if (!Char.IsDigit(ch))
                {
                    result = false;
                    break;
                }
            }
            return result;
        }

        private static bool IsVersion(string param)
        {
            bool result = true;
            // Parse success is tested by construction: any exception, including one from a null or
            // empty string, means not a version.
            try
            {
                new Version(param);
            }
            catch
            {
                result = false;
            }
            return result;
        }
    }
}
