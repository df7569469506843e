/*
 * Message kinds are numbered from one, so zero matches no defined kind.
 */
using System;

namespace Thrift.Protocol
{
    public enum TMessageType
    {
        Call = 1,
        Reply = 2,
        Exception = 3,
        Oneway = 4
    };
}
