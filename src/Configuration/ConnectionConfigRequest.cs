/*
 * Carries one service's calls between processes: Client writes a call as a named message with an
 * argument struct and reads the reply, and Processor reads that message on the serving side, picks
 * a function by its name and writes the reply. The work itself is done by an Iface, which a
 * Handler subclass implements. Each argument and result type writes only the fields it has, and on
 * read it skips any field whose id or wire type it does not expect. The message names written by
 * the send_ methods must equal the keys in Processor's map, and Handler's validate_function_list
 * answers the same three names.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Thrift;
using Thrift.Collections;
using Thrift.Protocol;
using Thrift.Proxy;
using Thrift.Transport;
using UnityEngine;

namespace Thrift.Configuration
{
  /// <summary>
  /// A service that pairs multicast servers and clients through the central hub
  /// </summary>
  public partial class ConnectionConfigRequest {
    /// <summary>
    /// The contract shared by both sides: Processor dispatches to it, and Handler implements it.
    /// </summary>
    public interface Iface {
      ConnectionConfig GetMulticastConnectionConfig(string mainConnectionAddress, string typeName, bool isClient, int processId, List<string> funcList, string customizedAddress);
      void validate_ping();
      List<string> validate_function_list();
    }

    /// <summary>
    /// Each Try method asks the ThriftClientProxy first, and answers false when the call cannot be
    /// made or fails.
    /// </summary>
    public class Client : ClientProxy {
      /// <summary>
      /// One protocol both reads and writes, so iprot_ and oprot_ are the same object.
      /// </summary>
      public Client(TProtocol prot) : this(prot, prot)
      {
      }

      public Client(TProtocol iprot, TProtocol oprot)
      {
        iprot_ = iprot;
        oprot_ = oprot;
      }

      protected TProtocol iprot_;
      protected TProtocol oprot_;
      protected int seqid_;

      /// <summary>
      /// Sends the call and then waits for its reply on the same connection; result is null on
      /// every path that answers false.
      /// </summary>
      public bool TryGetMulticastConnectionConfig(string mainConnectionAddress, string typeName, bool isClient, int processId, List<string> funcList, string customizedAddress, out ConnectionConfig result)
      {
        result = null;
        // When Ensure answers false, nothing is sent and the connection is left alone.
        if (!clientProxy.Ensure("TryGetMulticastConnectionConfig"))
          return false;
        try
        {
          send_GetMulticastConnectionConfig(mainConnectionAddress, typeName, isClient, processId, funcList, customizedAddress);
          result = recv_GetMulticastConnectionConfig();
          return true;
        }
        catch (Exception e)
        {
          // The connection's state is unknown after a failed call, so the next call opens it anew.
          Debug.LogException(e);
          // With the one-protocol constructor this is also oprot_'s transport, so both directions
          // close together.
          iprot_.Transport.Close();
          return false;
        }
      }

      protected void send_GetMulticastConnectionConfig(string mainConnectionAddress, string typeName, bool isClient, int processId, List<string> funcList, string customizedAddress)
      {
        // The message name is what Processor.Process looks up to choose the function on the
        // serving side.
        oprot_.WriteMessageBegin(new TMessage("GetMulticastConnectionConfig", TMessageType.Call, seqid_));
        GetMulticastConnectionConfig_args args = new GetMulticastConnectionConfig_args();
        args.MainConnectionAddress = mainConnectionAddress;
        args.TypeName = typeName;
        args.IsClient = isClient;
        args.ProcessId = processId;
        args.FuncList = funcList;
        args.CustomizedAddress = customizedAddress;
        args.Write(oprot_);
        oprot_.WriteMessageEnd();
        // Pushes the whole call out before recv_ starts waiting for the reply.
        oprot_.Transport.Flush();
      }

      /// <summary>
      /// A null result is an answer too: the handler had nothing to give.
      /// </summary>
      protected ConnectionConfig recv_GetMulticastConnectionConfig()
      {
        TMessage msg = iprot_.ReadMessageBegin();
        // The server answered with an error instead of a result; it is read fully so the stream
        // stays aligned, then thrown, which the Try method catches and turns into false.
        if (msg.Type == TMessageType.Exception) {
          TApplicationException x = TApplicationException.Read(iprot_);
          iprot_.ReadMessageEnd();
          throw x;
        }
        GetMulticastConnectionConfig_result result = new GetMulticastConnectionConfig_result();
        result.Read(iprot_);
        iprot_.ReadMessageEnd();
        // Null when the reply held no Success field, which is how a null from the handler travels.
        return result.Success;
      }

      /// <summary>
      /// The heartbeat: throws when the server cannot be reached.
      /// </summary>
      protected void validate_ping()
      {
        // There is no catch here, so both the NotOpen exception and any failure of send or receive
        // reach the caller.
        if (!clientProxy.Ensure("validate_ping"))
          throw new TTransportException(TTransportException.ExceptionType.NotOpen, "Cannot ping the server");
        send_validate_ping();
        recv_validate_ping();
      }

      protected void send_validate_ping()
      {
        oprot_.WriteMessageBegin(new TMessage("validate_ping", TMessageType.Call, seqid_));
        validate_ping_args args = new validate_ping_args();
        args.Write(oprot_);
        oprot_.WriteMessageEnd();
        oprot_.Transport.Flush();
      }

      protected void recv_validate_ping()
      {
        TMessage msg = iprot_.ReadMessageBegin();
        if (msg.Type == TMessageType.Exception) {
          TApplicationException x = TApplicationException.Read(iprot_);
          iprot_.ReadMessageEnd();
          throw x;
        }
        validate_ping_result result = new validate_ping_result();
        result.Read(iprot_);
        iprot_.ReadMessageEnd();
      }

      /// <summary>
      /// The names of the server's functions; ThriftClientProxy asks for them on each new connection.
      /// </summary>
      protected List<string> validate_function_list()
      {
        // Unlike the other two calls, this one does not go through Ensure and expects an open
        // connection.
        send_validate_function_list();
        return recv_validate_function_list();
      }

      protected void send_validate_function_list()
      {
        oprot_.WriteMessageBegin(new TMessage("validate_function_list", TMessageType.Call, seqid_));
        validate_function_list_args args = new validate_function_list_args();
        args.Write(oprot_);
        oprot_.WriteMessageEnd();
        oprot_.Transport.Flush();
      }

      protected List<string> recv_validate_function_list()
      {
        TMessage msg = iprot_.ReadMessageBegin();
        if (msg.Type == TMessageType.Exception) {
          TApplicationException x = TApplicationException.Read(iprot_);
          iprot_.ReadMessageEnd();
          throw x;
        }
        validate_function_list_result result = new validate_function_list_result();
        result.Read(iprot_);
        iprot_.ReadMessageEnd();
        // A null list is left out on write, but an empty one is written with a count of 0 and
        // reads back as an empty list, so only a missing field ends here.
        if (result.Success != null) {
          return result.Success;
        }
        throw new TApplicationException(TApplicationException.ExceptionType.MissingResult, "validate_function_list failed: unknown result");
      }
    }

    /// <summary>
    /// The base of a handler. The server's calls go through HandlerProxy.Invoke, which hands them
    /// to the main thread, where they reach the public methods that a handler overrides.
    /// </summary>
    public abstract class Handler : HandlerProxy, Iface {
      /// <summary>
      /// The only method a subclass must supply; it runs when the hub's call reaches it through
      /// Invoke.
      /// </summary>
      public abstract ConnectionConfig GetMulticastConnectionConfig(string mainConnectionAddress, string typeName, bool isClient, int processId, List<string> funcList, string customizedAddress);

      /// <summary>
      /// The three names equal the keys of Processor's map and the names the send_ methods write.
      /// </summary>
      public List<string> validate_function_list()
      {
        return new List<string> { "GetMulticastConnectionConfig", "validate_ping", "validate_function_list" };
      }

      /// <summary>
      /// Reached only through an Iface reference, such as Processor's iface_; the arguments go to
      /// Invoke in declaration order, and the cast turns any answer that is not a ConnectionConfig
      /// into null.
      /// </summary>
      ConnectionConfig Iface.GetMulticastConnectionConfig(string mainConnectionAddress, string typeName, bool isClient, int processId, List<string> funcList, string customizedAddress)
      {
        return Invoke("GetMulticastConnectionConfig", new object[] { mainConnectionAddress, typeName, isClient, processId, funcList, customizedAddress }) as ConnectionConfig;
      }

      void Iface.validate_ping()
      {
        Invoke("validate_ping", new object[] { });
      }

      /// <summary>
      /// This explicit version goes through Invoke, while the public method above answers directly;
      /// a call through Iface takes this path.
      /// </summary>
      List<string> Iface.validate_function_list()
      {
        return Invoke("validate_function_list", new object[] { }) as List<string>;
      }
    }

    /// <summary>
    /// Serves one incoming message per Process call and writes its reply on oprot.
    /// </summary>
    public class Processor : TProcessor {
      public Processor(Iface iface)
      {
        iface_ = iface;
        // The keys must match the message names the client writes; a name missing here is answered
        // with UnknownMethod.
        processMap_["GetMulticastConnectionConfig"] = GetMulticastConnectionConfig_Process;
        processMap_["validate_ping"] = validate_ping_Process;
        processMap_["validate_function_list"] = validate_function_list_Process;
      }

      protected delegate void ProcessFunction(int seqid, TProtocol iprot, TProtocol oprot);
      private Iface iface_;
      protected Dictionary<string, ProcessFunction> processMap_ = new Dictionary<string, ProcessFunction>();

      /// <summary>
      /// Answers true on every path shown; exceptions from reading or writing propagate to the
      /// caller.
      /// </summary>
      public bool Process(TProtocol iprot, TProtocol oprot)
      {
        TMessage msg = iprot.ReadMessageBegin();
        ProcessFunction fn;
        processMap_.TryGetValue(msg.Name, out fn);
        // The unknown call's argument struct is skipped and the message ended, so the stream is at
        // the next message before the error reply goes out.
        if (fn == null) {
          TProtocolUtil.Skip(iprot, TType.Struct);
          iprot.ReadMessageEnd();
          TApplicationException x = new TApplicationException (TApplicationException.ExceptionType.UnknownMethod, "Invalid method name: '" + msg.Name + "'");
          // Echoes the caller's sequence id so the reply matches the call it answers.
          oprot.WriteMessageBegin(new TMessage(msg.Name, TMessageType.Exception, msg.SeqID));
          x.Write(oprot);
          oprot.WriteMessageEnd();
          oprot.Transport.Flush();
          return true;
        }
        fn(msg.SeqID, iprot, oprot);
        return true;
      }

      /// <summary>
      /// The arguments are read and the incoming message ended before the handler runs, so the
      /// reply is written only after the whole request is consumed.
      /// </summary>
      public void GetMulticastConnectionConfig_Process(int seqid, TProtocol iprot, TProtocol oprot)
      {
        GetMulticastConnectionConfig_args args = new GetMulticastConnectionConfig_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        GetMulticastConnectionConfig_result result = new GetMulticastConnectionConfig_result();
        try {
          // With a Handler as iface_, this is the explicit Iface method, which routes through
          // Invoke.
          result.Success = iface_.GetMulticastConnectionConfig(args.MainConnectionAddress, args.TypeName, args.IsClient, args.ProcessId, args.FuncList, args.CustomizedAddress);
          oprot.WriteMessageBegin(new TMessage("GetMulticastConnectionConfig", TMessageType.Reply, seqid));
          result.Write(oprot);
        } catch (TTransportException) {
          throw;
        } catch (Exception ex) {
          Console.Error.WriteLine("Error occurred in processor:");
          Console.Error.WriteLine(ex.ToString());
          TApplicationException x = new TApplicationException(TApplicationException.ExceptionType.InternalError, " Internal error.");
          oprot.WriteMessageBegin(new TMessage("GetMulticastConnectionConfig", TMessageType.Exception, seqid));
          x.Write(oprot);
        }
        // Shared by the reply and the error path: each has written a message begin and its body by
        // now.
        oprot.WriteMessageEnd();
        oprot.Transport.Flush();
      }

      /// <summary>
      /// Same shape as GetMulticastConnectionConfig_Process, with an empty argument struct and an
      /// empty reply.
      /// </summary>
      public void validate_ping_Process(int seqid, TProtocol iprot, TProtocol oprot)
      {
        validate_ping_args args = new validate_ping_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        validate_ping_result result = new validate_ping_result();
        try {
          iface_.validate_ping();
          oprot.WriteMessageBegin(new TMessage("validate_ping", TMessageType.Reply, seqid));
          result.Write(oprot);
        } catch (TTransportException) {
          throw;
        } catch (Exception ex) {
          Console.Error.WriteLine("Error occurred in processor:");
          Console.Error.WriteLine(ex.ToString());
          TApplicationException x = new TApplicationException(TApplicationException.ExceptionType.InternalError, " Internal error.");
          oprot.WriteMessageBegin(new TMessage("validate_ping", TMessageType.Exception, seqid));
          x.Write(oprot);
        }
        oprot.WriteMessageEnd();
        oprot.Transport.Flush();
      }

      /// <summary>
      /// Same shape again; the list the handler returns becomes the reply's Success field.
      /// </summary>
      public void validate_function_list_Process(int seqid, TProtocol iprot, TProtocol oprot)
      {
        validate_function_list_args args = new validate_function_list_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        validate_function_list_result result = new validate_function_list_result();
        try {
          // A null list from the handler makes Write leave the field out, and the client then
          // throws MissingResult.
          result.Success = iface_.validate_function_list();
          oprot.WriteMessageBegin(new TMessage("validate_function_list", TMessageType.Reply, seqid));
          result.Write(oprot);
        } catch (TTransportException) {
          throw;
        } catch (Exception ex) {
          Console.Error.WriteLine("Error occurred in processor:");
          Console.Error.WriteLine(ex.ToString());
          TApplicationException x = new TApplicationException(TApplicationException.ExceptionType.InternalError, " Internal error.");
          oprot.WriteMessageBegin(new TMessage("validate_function_list", TMessageType.Exception, seqid));
          x.Write(oprot);
        }
        oprot.WriteMessageEnd();
        oprot.Transport.Flush();
      }
    }

    [Serializable]
    public partial class GetMulticastConnectionConfig_args : TBase
    {
      public string MainConnectionAddress { get; set; }

      public string TypeName { get; set; }

      public bool IsClient { get; set; }

      public int ProcessId { get; set; }

      public List<string> FuncList { get; set; }

      public string CustomizedAddress { get; set; }

      /// <summary>
      /// Reads fields until the Stop marker; a field that never arrives keeps its default, such as
      /// null, false or 0.
      /// </summary>
      public void Read (TProtocol iprot)
      {
        // Paired with the decrement in finally, so the depth stays balanced even when a read
        // throws partway.
        iprot.IncrementRecursionDepth();
        try
        {
          TField field;
          iprot.ReadStructBegin();
          while (true)
          {
            field = iprot.ReadFieldBegin();
            if (field.Type == TType.Stop) { 
              break;
            }
            // The ids here match the ones Write gives each field, 1 through 6.
            switch (field.ID)
            {
              case 1:
                if (field.Type == TType.String) {
                  MainConnectionAddress = iprot.ReadString();
                } else { 
                  // A known id with an unexpected wire type is skipped instead of failing the
                  // whole read.
                  TProtocolUtil.Skip(iprot, field.Type);
                }
                break;
              case 2:
                if (field.Type == TType.String) {
                  TypeName = iprot.ReadString();
                } else { 
                  TProtocolUtil.Skip(iprot, field.Type);
                }
                break;
              case 3:
                if (field.Type == TType.Bool) {
                  IsClient = iprot.ReadBool();
                } else { 
                  TProtocolUtil.Skip(iprot, field.Type);
                }
                break;
              case 4:
                if (field.Type == TType.I32) {
                  ProcessId = iprot.ReadI32();
                } else { 
                  TProtocolUtil.Skip(iprot, field.Type);
                }
                break;
              case 5:
                if (field.Type == TType.List) {
                  {
                    // A fresh list replaces any earlier value, so a repeated field keeps only its
                    // last copy.
                    FuncList = new List<string>();
                    TList _list0 = iprot.ReadListBegin();
                    for( int _i1 = 0; _i1 < _list0.Count; ++_i1)
                    {
                      FuncList.Add(iprot.ReadString());
                    }
                    iprot.ReadListEnd();
                  }
                } else { 
                  TProtocolUtil.Skip(iprot, field.Type);
                }
                break;
              case 6:
                if (field.Type == TType.String) {
                  CustomizedAddress = iprot.ReadString();
                } else { 
                  TProtocolUtil.Skip(iprot, field.Type);
                }
                break;
              // Ids this type does not know are skipped, so a sender with extra fields can still
              // be read.
              default: 
                TProtocolUtil.Skip(iprot, field.Type);
                break;
            }
            iprot.ReadFieldEnd();
          }
          iprot.ReadStructEnd();
        }
        finally
        {
          iprot.DecrementRecursionDepth();
        }
      }

      /// <summary>
      /// The strings and the list are optional, and left out when null.
      /// </summary>
      public void Write(TProtocol oprot) {
        // The field object is reused for each field and only describes the header written next.
        oprot.IncrementRecursionDepth();
        try
        {
          TStruct struc = new TStruct("GetMulticastConnectionConfig_args");
          oprot.WriteStructBegin(struc);
          TField field = new TField();
          if (MainConnectionAddress != null) {
            field.Name = "mainConnectionAddress";
            field.Type = TType.String;
            field.ID = 1;
            oprot.WriteFieldBegin(field);
            oprot.WriteString(MainConnectionAddress);
            oprot.WriteFieldEnd();
          }
          if (TypeName != null) {
            field.Name = "typeName";
            field.Type = TType.String;
            field.ID = 2;
            oprot.WriteFieldBegin(field);
            oprot.WriteString(TypeName);
            oprot.WriteFieldEnd();
          }
          // IsClient and ProcessId are value types with no null state, so they are written on
          // every call.
          field.Name = "isClient";
          field.Type = TType.Bool;
          field.ID = 3;
          oprot.WriteFieldBegin(field);
          oprot.WriteBool(IsClient);
          oprot.WriteFieldEnd();
          field.Name = "processId";
          field.Type = TType.I32;
          field.ID = 4;
          oprot.WriteFieldBegin(field);
          oprot.WriteI32(ProcessId);
          oprot.WriteFieldEnd();
          if (FuncList != null) {
            field.Name = "funcList";
            field.Type = TType.List;
            field.ID = 5;
            oprot.WriteFieldBegin(field);
            {
              // The element type and count come first, then each string in list order.
              oprot.WriteListBegin(new TList(TType.String, FuncList.Count));
              foreach (string _iter2 in FuncList)
              {
                oprot.WriteString(_iter2);
              }
              oprot.WriteListEnd();
            }
            oprot.WriteFieldEnd();
          }
          if (CustomizedAddress != null) {
            field.Name = "customizedAddress";
            field.Type = TType.String;
            field.ID = 6;
            oprot.WriteFieldBegin(field);
            oprot.WriteString(CustomizedAddress);
            oprot.WriteFieldEnd();
          }
          // The Stop marker is what ends Read's loop on the other side.
          oprot.WriteFieldStop();
          oprot.WriteStructEnd();
        }
        finally
        {
          oprot.DecrementRecursionDepth();
        }
      }
    }

    [Serializable]
    public partial class GetMulticastConnectionConfig_result : TBase
    {
      public ConnectionConfig Success { get; set; }

      /// <summary>
      /// Success has id 0 and is the only field a reply can carry.
      /// </summary>
      public void Read (TProtocol iprot)
      {
        iprot.IncrementRecursionDepth();
        try
        {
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
              case 0:
                if (field.Type == TType.Struct) {
                  // ConnectionConfig reads its own fields from the same protocol.
                  Success = new ConnectionConfig();
                  Success.Read(iprot);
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
        }
        finally
        {
          iprot.DecrementRecursionDepth();
        }
      }

      /// <summary>
      /// A null Success is left out, and reads back as null.
      /// </summary>
      public void Write(TProtocol oprot) {
        oprot.IncrementRecursionDepth();
        try
        {
          TStruct struc = new TStruct("GetMulticastConnectionConfig_result");
          oprot.WriteStructBegin(struc);
          TField field = new TField();
          if (Success != null) {
            field.Name = "Success";
            field.Type = TType.Struct;
            field.ID = 0;
            oprot.WriteFieldBegin(field);
            Success.Write(oprot);
            oprot.WriteFieldEnd();
          }
          oprot.WriteFieldStop();
          oprot.WriteStructEnd();
        }
        finally
        {
          oprot.DecrementRecursionDepth();
        }
      }
    }

    /// <summary>
    /// The arguments of validate_ping and validate_function_list, and the result of validate_ping:
    /// structs with no field.
    /// </summary>
    [Serializable]
    public partial class validate_ping_args : TBase
    {
      /// <summary>
      /// The struct has no fields, so every field met is skipped until Stop.
      /// </summary>
      public void Read (TProtocol iprot)
      {
        iprot.IncrementRecursionDepth();
        try
        {
          TField field;
          iprot.ReadStructBegin();
          while (true)
          {
            field = iprot.ReadFieldBegin();
            if (field.Type == TType.Stop) { 
              break;
            }
            TProtocolUtil.Skip(iprot, field.Type);
            iprot.ReadFieldEnd();
          }
          iprot.ReadStructEnd();
        }
        finally
        {
          iprot.DecrementRecursionDepth();
        }
      }

      public void Write(TProtocol oprot) {
        oprot.IncrementRecursionDepth();
        try
        {
          // The struct name comes from the runtime type, so each derived class names itself;
          // TBinaryProtocol does not write the name at all.
          oprot.WriteStructBegin(new TStruct(GetType().Name));
          oprot.WriteFieldStop();
          oprot.WriteStructEnd();
        }
        finally
        {
          oprot.DecrementRecursionDepth();
        }
      }
    }

    [Serializable]
    public partial class validate_ping_result : validate_ping_args
    {
    }

    [Serializable]
    public partial class validate_function_list_args : validate_ping_args
    {
    }

    [Serializable]
    public partial class validate_function_list_result : TBase
    {
      public List<string> Success { get; set; }

      /// <summary>
      /// Reads the list under id 0; a reply with no such field leaves Success null.
      /// </summary>
      public void Read (TProtocol iprot)
      {
        iprot.IncrementRecursionDepth();
        try
        {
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
              case 0:
                if (field.Type == TType.List) {
                  {
                    // A new list each time the field is read, so a repeated field keeps only its
                    // last copy.
                    Success = new List<string>();
                    TList _list3 = iprot.ReadListBegin();
                    for( int _i4 = 0; _i4 < _list3.Count; ++_i4)
                    {
                      Success.Add(iprot.ReadString());
                    }
                    iprot.ReadListEnd();
                  }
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
        }
        finally
        {
          iprot.DecrementRecursionDepth();
        }
      }

      public void Write(TProtocol oprot) {
        oprot.IncrementRecursionDepth();
        try
        {
          TStruct struc = new TStruct("validate_function_list_result");
          oprot.WriteStructBegin(struc);
          TField field = new TField();
          // An empty list is still written, with a count of 0, so it reads back as an empty list
          // and not null.
          if (Success != null) {
            field.Name = "Success";
            field.Type = TType.List;
            field.ID = 0;
            oprot.WriteFieldBegin(field);
            {
              oprot.WriteListBegin(new TList(TType.String, Success.Count));
              foreach (string _iter5 in Success)
              {
                oprot.WriteString(_iter5);
              }
              oprot.WriteListEnd();
            }
            oprot.WriteFieldEnd();
          }
          oprot.WriteFieldStop();
          oprot.WriteStructEnd();
        }
        finally
        {
          oprot.DecrementRecursionDepth();
        }
      }
    }

  }
}
