/*
 * A service written by hand in the shape the Thrift generator gives, used by the tests beside
 * ConnectionConfigRequest. The Client writes one Call message per function through its protocol.
 * Only the two validate_ functions read a reply back; Say and Shout pass the proxy's Ensure check
 * and are sent without waiting. Handler routes each Iface call through HandlerProxy.Invoke by
 * name. On the server side, Processor reads one message, dispatches it to the Iface, and writes a
 * reply only for the validate_ functions, or an exception for a name it does not know.
 */
using System;
using System.Collections.Generic;
using Thrift;
using Thrift.Collections;
using Thrift.Configuration;
using Thrift.Protocol;
using Thrift.Proxy;
using Thrift.Transport;

namespace Thrift.Unity.Tests
{
  /// <summary>
  /// A game's own service in the generated style: two oneway functions,
  /// oneway void Say(1: string text) and oneway void Shout(1: string text).
  /// Its validate_ structs are ConnectionConfigRequest's, to keep it small.
  /// </summary>
  public class Chat {
    /// <summary>
    /// Processor dispatches into this; validate_ping and validate_function_list sit beside the two
    /// service functions so a client can ping the server and ask which names it serves.
    /// </summary>
    public interface Iface {
      void Say(string text);
      void Shout(string text);
      void validate_ping();
      List<string> validate_function_list();
    }

    /// <summary>
    /// Wraps one protocol for both writing and reading, and sends every message with sequence id 0.
    /// </summary>
    public class Client : ClientProxy {
      public Client(TProtocol prot)
      {
        prot_ = prot;
      }

      protected TProtocol prot_;

      /// <summary>
      /// Returns false without writing anything when clientProxy.Ensure refuses the name. Otherwise
      /// the call is oneway, so true means only that the message was flushed, not that the handler
      /// ran.
      /// </summary>
      public bool TrySay(string text)
      {
        if (!clientProxy.Ensure("TrySay"))
          return false;
        send_Say(text);
        return true;
      }

      public bool TryShout(string text)
      {
        if (!clientProxy.Ensure("TryShout"))
          return false;
        send_Shout(text);
        return true;
      }

      protected void send_Say(string text)
      {
        Send("Say", new Text_args { Text = text });
      }

      protected void send_Shout(string text)
      {
        Send("Shout", new Text_args { Text = text });
      }

      /// <summary>
      /// Unlike the Try methods, this throws a NotOpen transport exception when Ensure refuses,
      /// then waits for the empty reply. It is protected, so JobTests reaches it by reflection.
      /// </summary>
      protected void validate_ping()
      {
        if (!clientProxy.Ensure("validate_ping"))
          throw new TTransportException(TTransportException.ExceptionType.NotOpen, "Cannot ping the server");
        Send("validate_ping", new ConnectionConfigRequest.validate_ping_args());
        Receive(new ConnectionConfigRequest.validate_ping_result());
      }

      /// <summary>
      /// There is no Ensure check here. A server error arrives as an Exception message, which
      /// Receive throws as a TApplicationException.
      /// </summary>
      protected List<string> validate_function_list()
      {
        Send("validate_function_list", new ConnectionConfigRequest.validate_function_list_args());
        ConnectionConfigRequest.validate_function_list_result result = new ConnectionConfigRequest.validate_function_list_result();
        Receive(result);
        return result.Success;
      }

      /// <summary>
      /// Flushes after each message, so a oneway call goes out to the server without waiting for
      /// later traffic.
      /// </summary>
      private void Send(string name, TBase args)
      {
        prot_.WriteMessageBegin(new TMessage(name, TMessageType.Call, 0));
        args.Write(prot_);
        prot_.WriteMessageEnd();
        prot_.Transport.Flush();
      }

      /// <summary>
      /// An Exception-type message carries a TApplicationException instead of the result struct, so
      /// it is read and thrown before result.Read is tried. The message name and sequence id are
      /// not checked.
      /// </summary>
      private void Receive(TBase result)
      {
        TMessage msg = prot_.ReadMessageBegin();
        if (msg.Type == TMessageType.Exception)
          throw TApplicationException.Read(prot_);
        result.Read(prot_);
        prot_.ReadMessageEnd();
      }
    }

    /// <summary>
    /// Implements Iface explicitly, so calls arriving from Processor go through HandlerProxy.Invoke
    /// by name, while subclasses such as ChatHandler only override the public abstract Say and
    /// Shout.
    /// </summary>
    public abstract class Handler : HandlerProxy, Iface {
      public abstract void Say(string text);

      public abstract void Shout(string text);

      /// <summary>
      /// A fixed list matching the four names that Processor dispatches.
      /// </summary>
      public List<string> validate_function_list()
      {
        return new List<string> { "Say", "Shout", "validate_ping", "validate_function_list" };
      }

      void Iface.Say(string text)
      {
        Invoke("Say", new object[] { text });
      }

      void Iface.Shout(string text)
      {
        Invoke("Shout", new object[] { text });
      }

      void Iface.validate_ping()
      {
        Invoke("validate_ping", new object[] { });
      }

      List<string> Iface.validate_function_list()
      {
        // A result from Invoke that is not a List of string comes back as null through the as
        // cast.
        return Invoke("validate_function_list", new object[] { }) as List<string>;
      }
    }

    public class Processor : TProcessor {
      public Processor(Iface iface)
      {
        iface_ = iface;
      }

      private Iface iface_;

      /// <summary>
      /// Reads exactly one message and always returns true. The argument struct is chosen by name
      /// before dispatch: Say and Shout read Text_args, and every other name, unknown ones
      /// included, reads validate_ping_args.
      /// </summary>
      public bool Process(TProtocol iprot, TProtocol oprot)
      {
        TMessage msg = iprot.ReadMessageBegin();
        TBase args = msg.Name == "Say" || msg.Name == "Shout" ? new Text_args() : (TBase)new ConnectionConfigRequest.validate_ping_args();
        args.Read(iprot);
        iprot.ReadMessageEnd();
        // The reply for validate_ping; only validate_function_list replaces it.
        TBase result = new ConnectionConfigRequest.validate_ping_result();
        switch (msg.Name) {
          case "Say":
            iface_.Say(((Text_args)args).Text);
            // Oneway: return without writing to oprot, since the client reads no reply to these.
            return true;
          case "Shout":
            iface_.Shout(((Text_args)args).Text);
            return true;
          case "validate_ping":
            iface_.validate_ping();
            break;
          case "validate_function_list":
            result = new ConnectionConfigRequest.validate_function_list_result { Success = iface_.validate_function_list() };
            break;
          default:
            // For an unknown name, answer with an Exception message that carries UnknownMethod and
            // the caller's sequence id; Client.Receive turns it into a thrown
            // TApplicationException.
            oprot.WriteMessageBegin(new TMessage(msg.Name, TMessageType.Exception, msg.SeqID));
            new TApplicationException(TApplicationException.ExceptionType.UnknownMethod, "Invalid method name: '" + msg.Name + "'").Write(oprot);
            oprot.WriteMessageEnd();
            oprot.Transport.Flush();
            return true;
        }
        oprot.WriteMessageBegin(new TMessage(msg.Name, TMessageType.Reply, msg.SeqID));
        result.Write(oprot);
        oprot.WriteMessageEnd();
        oprot.Transport.Flush();
        return true;
      }
    }

    /// <summary>
    /// The arguments of Say and Shout.
    /// </summary>
    public class Text_args : TBase
    {
      public string Text { get; set; }

      /// <summary>
      /// Reads fields until Stop. Field 1 is taken only when it is a string; any other id or type
      /// is skipped by its wire type. If field 1 never comes, Text stays null.
      /// </summary>
      public void Read (TProtocol iprot)
      {
        iprot.ReadStructBegin();
        while (true)
        {
          TField field = iprot.ReadFieldBegin();
          if (field.Type == TType.Stop)
            break;
          if (field.ID == 1 && field.Type == TType.String)
            Text = iprot.ReadString();
          else
            TProtocolUtil.Skip(iprot, field.Type);
          iprot.ReadFieldEnd();
        }
        iprot.ReadStructEnd();
      }

      public void Write(TProtocol oprot) {
        oprot.WriteStructBegin(new TStruct("Text_args"));
        oprot.WriteFieldBegin(new TField("text", TType.String, 1));
        oprot.WriteString(Text);
        oprot.WriteFieldEnd();
        oprot.WriteFieldStop();
        oprot.WriteStructEnd();
      }
    }
  }
}
