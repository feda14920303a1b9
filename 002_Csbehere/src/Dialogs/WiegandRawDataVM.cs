/*
 * Turns raw Wiegand capture bytes into numbered rows of data bit and clock value for display.
 */
using CSBeHereEFModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Csbehere.Dialogs
{
    public class WiegandRawDataVM
    {
        public WiegandRawDataVM(byte[] rawdata)
        {
            var ushorts = new ushort[rawdata.Length / 2];
            Buffer.BlockCopy(rawdata, 0, ushorts, 0, ushorts.Length * 2);
            int counter = 1;
            // Each 16-bit sample holds data in bit 0 and the clock above it; e.g. sample 3 gives
            // Data 1, Clk 1. An odd trailing byte is dropped.
            Items = ushorts.Select(d => new { Index = counter++, Data = (d & 1), Clk = (d >> 1) });
        }
        public WiegandRawDataVM(authentication a) : this(a.rawwieganddata) { }
        public WiegandRawDataVM(corruptedchipreading a) : this(a.rawwieganddata) { }
        public IEnumerable<object> Items { get; }
    }
}
