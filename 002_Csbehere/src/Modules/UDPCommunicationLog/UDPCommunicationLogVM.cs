/*
 * Lists logged UDP traffic in a DataGrid. UDPCommunicationLogVM reads received and sent rows from
 * the database for a chosen date range and merges them into one time-ordered sequence. It wraps
 * each row in udpdatareceived or udpdatasent. Their shared base constructor parses the header,
 * looks up the controller by serial number, and validates the message. The subclasses then map the
 * function code to a display name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CSBeHereEFModel;
using Lantavex.UI.Desktop;
using Lantavex.Base;
using System.Windows.Controls;
using MilaLio.Utils;

namespace Csbehere.Modules.UDPCommunicationLog
{
  /// <summary>
  /// Holds one logged datagram. Every header-derived member is set only when parsing succeeds;
  /// otherwise they stay null or zero and valid stays false.
  /// </summary>
  abstract class udpdataanc
  {
    public DateTime dt { get; }
    public byte[] ip { get; }
    public int port { get; }
    public byte[] data { get; }

    public bool parsable { get; }
    public bool valid { get; }
    public byte[] serial { get; }
    /// <summary>
    /// An unparsable message shows its whole raw bytes here instead of a payload.
    /// </summary>
    public byte[] specificdata => parsable ? _payload : data;
    public int? fun { get; }
    public ushort rst { get; }
    public uint ard_msg { get; }
    public uint srv_udp { get; }
    public uint srv_tcp { get; }
    readonly byte[] _payload;

    public controller controller { get; }

    public udpdataanc(DateTime adt, byte[] aip, int aport, byte[] adata, Dictionary<IEnumerable<byte>, controller> controllers)
    {
      dt = adt;
      ip = aip;
      port = aport;
      data = adata;

      UDPHeader header;
      // valid can only become true for a parsable message, since validation needs the parsed
      // header and payload.
      if (LantavexCommunicationUtils.TryParseMessage(data, out header, out _payload))
      {
        parsable = true;

        serial = header.serialnr;
        fun = (int)header.Func;
        rst = header.Nonce.restart;
        ard_msg = header.Nonce.ard_msg;
        srv_udp = header.Nonce.srv_udp;
        srv_tcp = header.Nonce.srv_tcp;
        // The Dictionary indexer throws if the serial is not a key, and that exception propagates
        // out of the listing query in spocti.
        controller = controllers[header.serialnr];

        if (LantavexCommunicationUtils.ValidateMessage(data, header, _payload) == MessageState.OK)
        {
          valid = true;
        }
      }
    }
  }
  class udpdatareceived : udpdataanc
  {
    public string typstr => "Přijatá";
    public string funname { get; }
    /// <summary>
    /// For example, fun 0x35 gives "Door state (35)". When parsing failed, fun is null, the switch
    /// falls to "Other" and the hex part is empty.
    /// </summary>
    public string funstr => $"{funname} ({fun:x})";

    public udpdatareceived(DateTime adt, byte[] aip, int aport, byte[] adata, Dictionary<IEnumerable<byte>, controller> controllers) : base(adt, aip, aport, adata, controllers)
    {
      // Code 0x33 maps to "Response" in both directions; the other codes are direction-specific.
      switch (fun)
      {
        case 0x30: funname = "Heartbeat"; break;
        case 0x31: funname = "W26"; break;
        case 0x3a: funname = "W26+RAW"; break;
        case 0x32: funname = "Sync time request"; break;
        case 0x34: funname = "Corrupted"; break;
        case 0x35: funname = "Door state"; break;
        case 0x36: funname = "Fault"; break;
        case 0x37: funname = "MIVEZO"; break;
        case 0x38: funname = "WFULL"; break;
        case 0x39: funname = "WFULL+A"; break;
        case 0x3b: funname = "WFULL+A+RAW"; break;
        case 0x3c: funname = "Corrupted+RAW"; break;
        case 0x33: funname = "Response"; break;
        default: funname = "Other"; break;
      }
    }
  }
  class udpdatasent : udpdataanc
  {
    public string typstr => "Odeslaná";
    public string funname { get; }
    public string funstr => $"{funname} ({fun:x})";

    public udpdatasent(DateTime adt, byte[] aip, int aport, byte[] adata, Dictionary<IEnumerable<byte>, controller> controllers) : base(adt, aip, aport, adata, controllers)
    {
      switch (fun)
      {
        case 0x80: funname = "Open door"; break;
        case 0x81: funname = "Get pub EEPROM"; break;
        case 0x82: funname = "Set pub EEPROM"; break;
        case 0x85: funname = "Time sync"; break;
        case 0x86: funname = "Get SD state from EEPROM"; break;
        case 0x87: funname = "Set door intervals"; break;
        case 0x33: funname = "Response"; break;
        default: funname = "Other"; break;
      }
    }
  }

  class UDPCommunicationLogVM : ListingVMBase<udpdataanc>
  {
    public UDPCommunicationLogVM(DataGrid d) : base(d)
    {
      DoZobrazit();
    }

    DateTime _intervalFrom = DateTime.Today;
    public DateTime IntervalFrom
    {
      get => _intervalFrom; set
      {
        // The list is recomputed only when the value actually changes, so setting the same date
        // again does no query.
        if (SetProperty(ref _intervalFrom, value))
          DoZobrazit();
      }
    }
    DateTime _intervalTo = DateTime.Today;
    public DateTime IntervalTo
    {
      get => _intervalTo; set
      {
        if (SetProperty(ref _intervalTo, value))
          DoZobrazit();
      }
    }

    protected override List<udpdataanc> spocti()
    {
      // Adding a day makes the end date inclusive. With From = To = today, the filter keeps rows
      // from today 00:00 up to, but not including, tomorrow 00:00.
      var IntervalToPlus1 = IntervalTo.AddDays(1);

      // ToList runs inside the using block, so the query is fully enumerated before the context is
      // disposed.
      using (var ctx = new CsbehereDbContext())
      {
        // Serials are keyed through EnumerableComparer rather than default array equality, which
        // compares by reference. The header serial in the constructor is a different array
        // instance.
        var controllers = ctx.controllers.ToDictionary(c => (IEnumerable<byte>)c.serialnr, c => c, new ImportExportLib.Import.EnumerableComparer<byte>());

        // The typ tag records which table a row came from. At equal timestamps, received rows sort
        // before sent ones, then by id. AsEnumerable moves object construction to the client.
        return ctx.udpdata_received.Select(d => new { typ = 0, d.dt, d.ip, d.port, d.data, d.id }).Concat(
          ctx.udpdata_sent.Select(d => new { typ = 1, d.dt, d.ip, d.port, d.data, d.id }))
          .Where(d => d.dt >= IntervalFrom && d.dt < IntervalToPlus1)
          .OrderBy(d => d.dt).ThenBy(d => d.typ).ThenBy(d => d.id).AsEnumerable()
          .Select(d =>
          {
            udpdataanc res;
            switch (d.typ)
            {
              case 0: res = new udpdatareceived(d.dt, d.ip, d.port, d.data, controllers); break;
              case 1: res = new udpdatasent(d.dt, d.ip, d.port, d.data, controllers); break;
              // The query only ever produces typ 0 or 1, so this branch guards against the tags
              // above being changed.
              default: throw new ApplicationException("invalid typ");
            }
            return res;
          }).ToList();
      }
    }
  }
}
