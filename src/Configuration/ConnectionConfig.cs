/*
 * Carries what a client needs to reach a cluster and serializes it to and from a Thrift protocol:
 * server address, transport and protocol kinds, server type and priority, and server and client
 * timeouts. Write emits the seven values as fields 1 to 7 followed by a stop marker. Read accepts
 * them in any order, skips anything it does not recognise, and then demands that all seven were
 * seen. The field IDs differ from CentralHubConfig's (here Address is field 1 and TransportType
 * field 2), so the two structs are not interchangeable on the wire.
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
  /// A structure that contains information about how to connect to a cluster
  /// </summary>
  [Serializable]
  public class ConnectionConfig : TBase
  {
    /// <summary>
    /// The address of the server to connect to
    /// </summary>
    public string Address { get; set; }

    /// <summary>
    /// The transport type
    /// </summary>
    public TransportType TransportType { get; set; }

    /// <summary>
    /// The protocol type
    /// </summary>
    public ProtocolType ProtocolType { get; set; }

    /// <summary>
    /// The type of server the client should connect to
    /// </summary>
    public ServerType ServerType { get; set; }

    /// <summary>
    /// The priority of the server to connect to
    /// </summary>
    public ServerPriority ServerPriority { get; set; }

    /// <summary>
    /// The timeout for the server to use on the connections
    /// </summary>
    public int ServerTimeout { get; set; }

    /// <summary>
    /// The timeout that the client should use on the connections
    /// </summary>
    public int ClientTimeout { get; set; }

    /// <summary>
    /// Defaults leave Address null, so Write throws until Address is set or Read has filled it.
    /// </summary>
    public ConnectionConfig() {
    }

    /// <summary>
    /// Parameter order matches field IDs 1 to 7; values are stored without checks.
    /// </summary>
    public ConnectionConfig(string address, TransportType transportType, ProtocolType protocolType, ServerType serverType, ServerPriority serverPriority, int serverTimeout, int clientTimeout) : this() {
      this.Address = address;
      this.TransportType = transportType;
      this.ProtocolType = protocolType;
      this.ServerType = serverType;
      this.ServerPriority = serverPriority;
      this.ServerTimeout = serverTimeout;
      this.ClientTimeout = clientTimeout;
    }

    /// <summary>
    /// Loops over field headers until Stop, accepting a field only when both its ID and wire type
    /// match. Anything else is skipped, so the stream stays positioned at the next header, and
    /// ReadFieldEnd runs after each field either way. Any of the seven fields not accepted by the
    /// end raises TProtocolException, though earlier assignments to this instance remain.
    /// </summary>
    public void Read (TProtocol iprot)
    {
      // Balanced by the decrement in finally, including when a required-field check throws.
      iprot.IncrementRecursionDepth();
      try
      {
        bool isset_Address = false;
        bool isset_TransportType = false;
        bool isset_ProtocolType = false;
        bool isset_ServerType = false;
        bool isset_ServerPriority = false;
        bool isset_ServerTimeout = false;
        bool isset_ClientTimeout = false;
        TField field;
        iprot.ReadStructBegin();
        while (true)
        {
          field = iprot.ReadFieldBegin();
          if (field.Type == TType.Stop) { 
            break;
          }
          switch (field.ID)
          {
            case 1:
              // Example: a stream holding only field 1 as a string and field 2 as I32 sets Address
              // and TransportType. Read then fails on the ProtocolType check, because field 3
              // never arrived.
              if (field.Type == TType.String) {
                Address = iprot.ReadString();
                isset_Address = true;
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 2:
              if (field.Type == TType.I32) {
                // The cast is not range-checked, so an int outside the enum's members is kept as
                // is.
                TransportType = (TransportType)iprot.ReadI32();
                isset_TransportType = true;
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 3:
              if (field.Type == TType.I32) {
                ProtocolType = (ProtocolType)iprot.ReadI32();
                isset_ProtocolType = true;
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 4:
              if (field.Type == TType.I32) {
                ServerType = (ServerType)iprot.ReadI32();
                isset_ServerType = true;
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 5:
              if (field.Type == TType.I32) {
                ServerPriority = (ServerPriority)iprot.ReadI32();
                isset_ServerPriority = true;
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 6:
              if (field.Type == TType.I32) {
                ServerTimeout = iprot.ReadI32();
                isset_ServerTimeout = true;
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 7:
              // If the same ID appears twice, the later value wins and the flag simply stays true.
              if (field.Type == TType.I32) {
                ClientTimeout = iprot.ReadI32();
                isset_ClientTimeout = true;
              } else { 
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            default: 
              TProtocolUtil.Skip(iprot, field.Type);
              break;
          }
          iprot.ReadFieldEnd();
        }
        iprot.ReadStructEnd();
        // Evaluated in ID order, so only the first missing field is reported.
        if (!isset_Address)
          throw new TProtocolException(TProtocolException.INVALID_DATA, "required field Address not set");
        if (!isset_TransportType)
          throw new TProtocolException(TProtocolException.INVALID_DATA, "required field TransportType not set");
        if (!isset_ProtocolType)
          throw new TProtocolException(TProtocolException.INVALID_DATA, "required field ProtocolType not set");
        if (!isset_ServerType)
          throw new TProtocolException(TProtocolException.INVALID_DATA, "required field ServerType not set");
        if (!isset_ServerPriority)
          throw new TProtocolException(TProtocolException.INVALID_DATA, "required field ServerPriority not set");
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
    /// Writes fields 1 to 7 in ascending order through a single reused TField. Address is the only
    /// property checked, since the rest are value types. If Address is null, the exception comes
    /// after WriteStructBegin but before any field is written.
    /// </summary>
    public void Write(TProtocol oprot) {
      oprot.IncrementRecursionDepth();
      try
      {
        TStruct struc = new TStruct("ConnectionConfig");
        oprot.WriteStructBegin(struc);
        TField field = new TField();
        if (Address == null)
          throw new TProtocolException(TProtocolException.INVALID_DATA, "required field Address not set");
        field.Name = "address";
        field.Type = TType.String;
        field.ID = 1;
        oprot.WriteFieldBegin(field);
        oprot.WriteString(Address);
        oprot.WriteFieldEnd();
        field.Name = "transportType";
        field.Type = TType.I32;
        field.ID = 2;
        oprot.WriteFieldBegin(field);
        // The enum is written as its underlying int, which Read casts back.
        oprot.WriteI32((int)TransportType);
        oprot.WriteFieldEnd();
        field.Name = "protocolType";
        field.Type = TType.I32;
        field.ID = 3;
        oprot.WriteFieldBegin(field);
        oprot.WriteI32((int)ProtocolType);
        oprot.WriteFieldEnd();
        field.Name = "serverType";
        field.Type = TType.I32;
        field.ID = 4;
        oprot.WriteFieldBegin(field);
        oprot.WriteI32((int)ServerType);
        oprot.WriteFieldEnd();
        field.Name = "serverPriority";
        field.Type = TType.I32;
        field.ID = 5;
        oprot.WriteFieldBegin(field);
        oprot.WriteI32((int)ServerPriority);
        oprot.WriteFieldEnd();
        field.Name = "serverTimeout";
        field.Type = TType.I32;
        field.ID = 6;
        oprot.WriteFieldBegin(field);
        oprot.WriteI32(ServerTimeout);
        oprot.WriteFieldEnd();
        field.Name = "clientTimeout";
        field.Type = TType.I32;
        field.ID = 7;
        oprot.WriteFieldBegin(field);
        oprot.WriteI32(ClientTimeout);
        oprot.WriteFieldEnd();
        // Ends the field list so Read's loop sees Stop, and WriteStructEnd then closes the struct.
        oprot.WriteFieldStop();
        oprot.WriteStructEnd();
      }
      finally
      {
        oprot.DecrementRecursionDepth();
      }
    }

    /// <summary>
    /// Lists the properties in field-ID order. A null Address shows as an empty value after
    /// "Address: ".
    /// </summary>
    public override string ToString() {
      StringBuilder __sb = new StringBuilder("ConnectionConfig(");
      __sb.Append("Address: ");
      __sb.Append(Address);
      __sb.Append(", TransportType: ");
      __sb.Append(TransportType);
      __sb.Append(", ProtocolType: ");
      __sb.Append(ProtocolType);
      __sb.Append(", ServerType: ");
      __sb.Append(ServerType);
      __sb.Append(", ServerPriority: ");
      __sb.Append(ServerPriority);
      __sb.Append(", ServerTimeout: ");
      __sb.Append(ServerTimeout);
      __sb.Append(", ClientTimeout: ");
      __sb.Append(ClientTimeout);
      __sb.Append(")");
      return __sb.ToString();
    }

  }

}
