/*
 * Lists three decode outcomes: success, incomplete data, or error.
 */
using System.Net.Sockets;

namespace EvdaZa
{
	internal enum decodeStatus { decodeOk, decodeIncomplete, decodeError };
}
