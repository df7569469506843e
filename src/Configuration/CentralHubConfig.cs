/*
 * Holds the settings for a central hub server and moves them to and from a Thrift protocol stream:
 * whether it is a hub, its handler type, address, priority, server, transport and protocol kinds,
 * and two timeouts. Write emits the nine values as numbered fields 1 to 9, then a stop marker.
 * Read consumes fields in any order until that marker, matching each on both ID and wire type.
 * Read and Write share only the public properties, so an instance read from one stream can be
 * written to another. Both throw TProtocolException for a missing required value: Read checks that
 * every field arrived, and Write checks the two string properties for null.
 */
using System;
using System.Text;
using Thrift;
using Thrift.Collections;
using Thrift.Protocol;
using Thrift.Transport;

namespace Thrift.Configuration
{
  /// <summary>
  /// A structure that holds information about central hub server
  /// </summary>
  [Serializable]
  public class CentralHubConfig : TBase
  {
    /// <summary>
    /// If true, this config is for a central hub
    /// </summary>
    public bool IsCentralHub { get; set; }

    /// <summary>
    /// The handler type of the central hub
    /// </summary>
    public string CentralHubHandlerType { get; set; }

    /// <summary>
    /// The address of the server
    /// </summary>
    public string Address { get; set; }

    /// <summary>
    /// The priority of the server
    /// </summary>
    public ServerPriority ServerPriority { get; set; }

    /// <summary>
    /// The type of server
    /// </summary>
    public ServerType ServerType { get; set; }

    /// <summary>
    /// The transport type
    /// </summary>
    public TransportType TransportType { get; set; }

    /// <summary>
    /// The protocol type
    /// </summary>
    public ProtocolType ProtocolType { get; set; }

    /// <summary>
    /// The timeout for the server to use on the connections
    /// </summary>
    public int ServerTimeout { get; set; }

    /// <summary>
    /// The timeout that the client should use on the connections
    /// </summary>
    public int ClientTimeout { get; set; }

    /// <summary>
    /// Leaves every property at its default (false, null strings, zero enums and timeouts), so
    /// Write throws until CentralHubHandlerType and Address are set or Read has filled them.
    /// </summary>
    public CentralHubConfig() {
    }

    /// <summary>
    /// Parameters follow the wire field IDs 1 to 9 in order; nothing is validated here, so a null
    /// string only fails later in Write.
    /// </summary>
    public CentralHubConfig(bool isCentralHub, string centralHubHandlerType, string address, ServerPriority serverPriority, ServerType serverType, TransportType transportType, ProtocolType protocolType, int serverTimeout, int clientTimeout) : this() {
      this.IsCentralHub = isCentralHub;
      this.CentralHubHandlerType = centralHubHandlerType;
      this.Address = address;
      this.ServerPriority = serverPriority;
      this.ServerType = serverType;
      this.TransportType = transportType;
      this.ProtocolType = protocolType;
      this.ServerTimeout = serverTimeout;
      this.ClientTimeout = clientTimeout;
    }

    /// <summary>
    /// A field's ID picks the property, and its wire type must also match; otherwise the value is
    /// skipped and its flag stays false. Unknown IDs are skipped too, so a stream carrying extra
    /// fields still reads. A repeated ID overwrites the earlier value. After the stop marker, any
    /// of the nine fields that never arrived with the right type raises TProtocolException, and
    /// properties assigned before the throw keep their new values.
    /// </summary>
    public void Read (TProtocol iprot)
    {
      // Counts this nesting level on the protocol; the finally block undoes it so the depth stays
      // balanced even when a required-field check throws.
      iprot.IncrementRecursionDepth();
      try
      {
        // One flag per field records whether it was read with the correct type; these flags drive
        // the required-field checks after the loop.
        bool isset_IsCentralHub = false;
        bool isset_CentralHubHandlerType = false;
        bool isset_Address = false;
        bool isset_ServerPriority = false;
        bool isset_ServerType = false;
        bool isset_TransportType = false;
        bool isset_ProtocolType = false;
        bool isset_ServerTimeout = false;
        bool isset_ClientTimeout = false;
        TField field;
        iprot.ReadStructBegin();
        while (true)
        {
          field = iprot.ReadFieldBegin();
          // A Stop field ends the struct and carries no ID or value to read.
          if (field.Type == TType.Stop) { 
            break;
          }
          switch (field.ID)
          {
            case 1:
              // Example: if field 1 arrives as a string rather than Bool, the string is skipped
              // and isset_IsCentralHub stays false. Read then throws for IsCentralHub even though
              // a field with ID 1 was present.
              if (field.Type == TType.Bool) {
                IsCentralHub = iprot.ReadBool();
                isset_IsCentralHub = true;
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 2:
              if (field.Type == TType.String) {
                CentralHubHandlerType = iprot.ReadString();
                isset_CentralHubHandlerType = true;
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 3:
              if (field.Type == TType.String) {
                Address = iprot.ReadString();
                isset_Address = true;
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 4:
              if (field.Type == TType.I32) {
                // The int is cast straight to the enum, and C# does not range-check such casts, so
                // a number that names no member is stored as is.
                ServerPriority = (ServerPriority)iprot.ReadI32();
                isset_ServerPriority = true;
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 5:
              if (field.Type == TType.I32) {
                ServerType = (ServerType)iprot.ReadI32();
                isset_ServerType = true;
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 6:
              if (field.Type == TType.I32) {
                TransportType = (TransportType)iprot.ReadI32();
                isset_TransportType = true;
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 7:
              if (field.Type == TType.I32) {
                ProtocolType = (ProtocolType)iprot.ReadI32();
                isset_ProtocolType = true;
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 8:
              if (field.Type == TType.I32) {
                ServerTimeout = iprot.ReadI32();
                isset_ServerTimeout = true;
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 9:
              if (field.Type == TType.I32) {
                ClientTimeout = iprot.ReadI32();
                isset_ClientTimeout = true;
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            // Skipping unknown IDs consumes their value, which keeps the stream positioned on the
            // next field header instead of failing.
            default: 
              TProtocolUtil.Skip(iprot, field.Type);
              break;
          }
          iprot.ReadFieldEnd();
        }
        iprot.ReadStructEnd();
        // These checks run in field-ID order, so the exception names the lowest-numbered missing
        // field.
        if (!isset_IsCentralHub)
          throw new TProtocolException(TProtocolException.INVALID_DATA, "required field IsCentralHub not set");
        if (!isset_CentralHubHandlerType)
          throw new TProtocolException(TProtocolException.INVALID_DATA, "required field CentralHubHandlerType not set");
        if (!isset_Address)
          throw new TProtocolException(TProtocolException.INVALID_DATA, "required field Address not set");
        if (!isset_ServerPriority)
          throw new TProtocolException(TProtocolException.INVALID_DATA, "required field ServerPriority not set");
        if (!isset_ServerType)
          throw new TProtocolException(TProtocolException.INVALID_DATA, "required field ServerType not set");
        if (!isset_TransportType)
          throw new TProtocolException(TProtocolException.INVALID_DATA, "required field TransportType not set");
        if (!isset_ProtocolType)
          throw new TProtocolException(TProtocolException.INVALID_DATA, "required field ProtocolType not set");
        if (!isset_ServerTimeout)
          throw new TProtocolException(TProtocolException.INVALID_DATA, "required field ServerTimeout not set");
        if (!isset_ClientTimeout)
          throw new TProtocolException(TProtocolException.INVALID_DATA, "required field ClientTimeout not set");
      }
      finally
      {
        iprot.DecrementRecursionDepth();
      }
    }

    /// <summary>
    /// Serializes all nine properties as fields 1 to 9 in ascending ID order, reusing one TField
    /// whose name, type and ID are overwritten before each WriteFieldBegin. Only the two strings
    /// are checked, because the bool, enum and int properties always hold a value. If a string is
    /// null, the fields before it have already reached oprot when the exception is thrown.
    /// </summary>
    public void Write(TProtocol oprot) {
      oprot.IncrementRecursionDepth();
      try
      {
        TStruct struc = new TStruct("CentralHubConfig");
        oprot.WriteStructBegin(struc);
        TField field = new TField();
        field.Name = "isCentralHub";
        field.Type = TType.Bool;
        field.ID = 1;
        oprot.WriteFieldBegin(field);
        oprot.WriteBool(IsCentralHub);
        oprot.WriteFieldEnd();
        // Rejecting null here makes Write follow the same rule Read enforces: this field is
        // required.
        if (CentralHubHandlerType == null)
          throw new TProtocolException(TProtocolException.INVALID_DATA, "required field CentralHubHandlerType not set");
        field.Name = "centralHubHandlerType";
        field.Type = TType.String;
        field.ID = 2;
        oprot.WriteFieldBegin(field);
        oprot.WriteString(CentralHubHandlerType);
        oprot.WriteFieldEnd();
        if (Address == null)
          throw new TProtocolException(TProtocolException.INVALID_DATA, "required field Address not set");
        field.Name = "address";
        field.Type = TType.String;
        field.ID = 3;
        oprot.WriteFieldBegin(field);
        oprot.WriteString(Address);
        oprot.WriteFieldEnd();
        field.Name = "serverPriority";
        field.Type = TType.I32;
        field.ID = 4;
        oprot.WriteFieldBegin(field);
        // Each enum goes out as its underlying int, the inverse of the cast in Read.
        oprot.WriteI32((int)ServerPriority);
        oprot.WriteFieldEnd();
        field.Name = "serverType";
        field.Type = TType.I32;
        field.ID = 5;
        oprot.WriteFieldBegin(field);
        oprot.WriteI32((int)ServerType);
        oprot.WriteFieldEnd();
        field.Name = "transportType";
        field.Type = TType.I32;
        field.ID = 6;
        oprot.WriteFieldBegin(field);
        oprot.WriteI32((int)TransportType);
        oprot.WriteFieldEnd();
        field.Name = "protocolType";
        field.Type = TType.I32;
        field.ID = 7;
        oprot.WriteFieldBegin(field);
        oprot.WriteI32((int)ProtocolType);
        oprot.WriteFieldEnd();
        field.Name = "serverTimeout";
        field.Type = TType.I32;
        field.ID = 8;
        oprot.WriteFieldBegin(field);
        oprot.WriteI32(ServerTimeout);
        oprot.WriteFieldEnd();
        field.Name = "clientTimeout";
        field.Type = TType.I32;
        field.ID = 9;
        oprot.WriteFieldBegin(field);
        oprot.WriteI32(ClientTimeout);
        oprot.WriteFieldEnd();
        // Read's loop ends on this stop marker; without it, a reader would take the following
        // bytes as another field header.
        oprot.WriteFieldStop();
        oprot.WriteStructEnd();
      }
      finally
      {
        oprot.DecrementRecursionDepth();
      }
    }

    /// <summary>
    /// Produces a one-line summary such as "CentralHubConfig(IsCentralHub: True, ...,
    /// ClientTimeout: 30)". A null string appends nothing, and an enum prints its member name, or
    /// its number when it names no member.
    /// </summary>
    public override string ToString() {
      StringBuilder __sb = new StringBuilder("CentralHubConfig(");
      __sb.Append("IsCentralHub: ");
      __sb.Append(IsCentralHub);
      __sb.Append(", CentralHubHandlerType: ");
      __sb.Append(CentralHubHandlerType);
      __sb.Append(", Address: ");
      __sb.Append(Address);
      __sb.Append(", ServerPriority: ");
      __sb.Append(ServerPriority);
      __sb.Append(", ServerType: ");
      __sb.Append(ServerType);
      __sb.Append(", TransportType: ");
      __sb.Append(TransportType);
      __sb.Append(", ProtocolType: ");
      __sb.Append(ProtocolType);
      __sb.Append(", ServerTimeout: ");
      __sb.Append(ServerTimeout);
      __sb.Append(", ClientTimeout: ");
      __sb.Append(ClientTimeout);
      __sb.Append(")");
      return __sb.ToString();
    }

  }

}
