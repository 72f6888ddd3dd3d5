/*
 * Channel of a client visit, stored as a byte: HTTP or WebSocket.
 */
namespace TALDAREN.Framework.Authorization.Enums;

public enum VisitType : byte
{
    Http = 0,

    WebSocket = 1
}
