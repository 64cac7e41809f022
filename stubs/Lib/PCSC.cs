// Stand-in for the PC/SC library (namespaces PCSC, PCSC.Exceptions, PCSC.Iso7816), which no package
// registry serves. Only the members that DalveTo calls; each hands on to Debian's PC/SC library
// libpcsclite.so.1 (package libpcsclite1), which talks to pcscd.
namespace PCSC
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;
    using PCSC.Exceptions;

    public enum SCardScope { System = 2 }

    public enum SCardShareMode { Shared = 2 }

    public enum SCardProtocol { Any = 3 }

    internal static class NativeMethods
    {
        // DWORD and LONG are C unsigned long and long in pcsclite: 8 bytes on 64-bit Linux, so nint.
        private const string Lib = "libpcsclite.so.1";

        [StructLayout(LayoutKind.Sequential)]
        internal struct IoRequest { public nint Protocol; public nint PciLength; }

        [DllImport(Lib)] internal static extern nint SCardEstablishContext(nint scope, nint reserved1, nint reserved2, out nint context);
        [DllImport(Lib)] internal static extern nint SCardReleaseContext(nint context);
        [DllImport(Lib)] internal static extern nint SCardListReaders(nint context, string groups, byte[] readers, ref nint readersLength);
        [DllImport(Lib)] internal static extern nint SCardConnect(nint context, string reader, nint shareMode, nint protocols, out nint card, out nint activeProtocol);
        [DllImport(Lib)] internal static extern nint SCardDisconnect(nint card, nint disposition);
        [DllImport(Lib)] internal static extern nint SCardTransmit(nint card, ref IoRequest sendPci, byte[] send, nint sendLength, nint recvPci, byte[] recv, ref nint recvLength);

        internal static void Check(nint rc, string call)
        {
            if (rc != 0)
                throw new PCSCException(string.Format("{0} failed: 0x{1:X8}", call, (uint)rc));
        }
    }

    public class SCardContext : IDisposable
    {
        internal nint Handle { get; private set; }

        public void Establish(SCardScope scope)
        {
            NativeMethods.Check(NativeMethods.SCardEstablishContext((nint)scope, 0, 0, out nint handle), "SCardEstablishContext");
            Handle = handle;
        }

        public string[] GetReaders()
        {
            nint length = 0;
            NativeMethods.Check(NativeMethods.SCardListReaders(Handle, null, null, ref length), "SCardListReaders");
            byte[] names = new byte[length];
            NativeMethods.Check(NativeMethods.SCardListReaders(Handle, null, names, ref length), "SCardListReaders");
            return Encoding.UTF8.GetString(names, 0, (int)length).Split('\0', StringSplitOptions.RemoveEmptyEntries);
        }

        public void Release()
        {
            if (Handle == 0)
                return;
            nint handle = Handle;
            Handle = 0;
            NativeMethods.Check(NativeMethods.SCardReleaseContext(handle), "SCardReleaseContext");
        }

        public void Dispose()
        {
            Release();
        }
    }
}

namespace PCSC.Exceptions
{
    using System;

    public class PCSCException : Exception
    {
        public PCSCException(string message) : base(message) { }
    }
}

namespace PCSC.Iso7816
{
    using System;
    using PCSC;

    public class IsoReader : IDisposable
    {
        private readonly SCardContext context;
        private readonly bool releaseContextOnDispose;
        private nint card;
        private NativeMethods.IoRequest sendPci;

        public IsoReader(SCardContext context, string readerName, SCardShareMode mode, SCardProtocol protocol, bool releaseContextOnDispose)
        {
            this.context = context;
            this.releaseContextOnDispose = releaseContextOnDispose;
            NativeMethods.Check(NativeMethods.SCardConnect(context.Handle, readerName, (nint)mode, (nint)protocol, out card, out nint activeProtocol), "SCardConnect");
            sendPci = new NativeMethods.IoRequest { Protocol = activeProtocol, PciLength = 16 };
        }

        /// <summary>Sends a command APDU and returns the response APDU (data, SW1, SW2).</summary>
        public byte[] Transmit(byte[] command)
        {
            // This stub's Transmit sends and returns raw APDU bytes, whereas pcsc-sharp's
            // IsoReader.Transmit takes a CommandApdu and returns a Response object.
            byte[] response = new byte[65538];
            nint length = response.Length;
            NativeMethods.Check(NativeMethods.SCardTransmit(card, ref sendPci, command, command.Length, 0, response, ref length), "SCardTransmit");
            Array.Resize(ref response, (int)length);
            return response;
        }

        public void Dispose()
        {
            if (card != 0)
                NativeMethods.SCardDisconnect(card, 0);
            card = 0;
            if (releaseContextOnDispose)
                context.Dispose();
        }
    }
}
