/*
 * Splits a pipe-separated attribute value into cells, after turning spelled-out comparison words
 * into operator symbols. GetInfo returns "" for any index past the last cell.
 */
using System;
using System.Collections.Generic;

namespace Autorun.Tool
{
    class XmlDataLine
    {
        private List<string> Info = new List<string>();
        private const Char cellSplitter = '|';

        public int Count
        {
            get
            {
                return Info.Count;
            }
        }

        /// <summary>
        /// An index out of range, including a negative one, falls to the catch and returns "".
        /// </summary>
        public string GetInfo(int index)
        {
            string retVal = "";
            try
            {
                retVal = Info[index];
            }
            catch
            {
                retVal = "";
            }
            return retVal;
        }

        public XmlDataLine(string dataLine)
        {
            // A word is converted only when pipes surround it, so "a|equal|b" becomes "a|=|b". The
            // same word as the first or last cell stays as written.
            dataLine = dataLine.Replace("|less-than|", "|<|");
            dataLine = dataLine.Replace("|less-than-or-equal|", "|<=|");
            dataLine = dataLine.Replace("|greater-than|", "|>|");
            dataLine = dataLine.Replace("|greater-than-or-equal|", "|>=|");
            dataLine = dataLine.Replace("|equal|", "|=|");
            dataLine = dataLine.Replace("|not-equal|", "|!=|");

            Info.AddRange(dataLine.Split(cellSplitter));
        }
    }
}
