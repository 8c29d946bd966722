// Stand-in for the host program RaldeTro runs beside (the PC manager), which cannot be had here.
// Its sign-in: started with a user id and a nickname (and, if wanted, a head picture file) it is
// the signed-in host: it holds the host's event RaldeTroIPChost and its data block, sends the
// signed-in account message to RaldeTro whenever RaldeTro starts, and answers every request to
// open the sign-in (OPEN_LOGIN) with that message, until it is ended. Started with "signout" it
// sends the signed-out account message and ends. The messages are those IPCHelper reads: the
// MessageType (int), then the MessageAccountFunc fields in order (bool Status, bool Local,
// string NickName, string UserHeadPic, string UserId, int IStatus), as BinaryWriter writes them.
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Threading;

namespace PCManager
{
    internal static class Program
    {
        private const int ACCOUNT = 2;
        private const int OPEN_LOGIN = 3;
        private const string IPC_EVENT_NAME = "RaldeTroIPCmessage";
        private const string HOST_EVENT_NAME = "RaldeTroIPChost";
        private const string DATA_SUFFIX = "Data";
        private const int DATA_SIZE = 4096;
        private const int POLL_MS = 500;

        private static int Main(string[] args)
        {
            if (args.Length == 1 && args[0] == "signout")
            {
                Console.WriteLine(SendAccount(false, "", "", "") ? "signed out" : "RaldeTro is not running");
                return 0;
            }
            if (args.Length < 2 || args.Length > 3)
            {
                Console.WriteLine("usage: PCManager <user id> <nickname> [head picture file] | PCManager signout");
                return 1;
            }
            string headPicture = args.Length == 3 ? Path.GetFullPath(args[2]) : null;
            using (EventWaitHandle hostEvent = new EventWaitHandle(false, EventResetMode.AutoReset, HOST_EVENT_NAME))
            using (MemoryMappedFile hostBlock = MemoryMappedFile.CreateOrOpen(HOST_EVENT_NAME + DATA_SUFFIX, DATA_SIZE))
            {
                Console.WriteLine("signed in as " + args[1] + " (" + args[0] + "); Ctrl+C ends");
                bool wasRunning = false;
                while (true)
                {
                    bool openLogin = false;
                    if (hostEvent.WaitOne(POLL_MS))
                    {
                        using (BinaryReader reader = new BinaryReader(hostBlock.CreateViewStream()))
                        {
                            openLogin = reader.ReadInt32() == OPEN_LOGIN;
                        }
                    }
                    EventWaitHandle ipcEvent;
                    bool running = EventWaitHandle.TryOpenExisting(IPC_EVENT_NAME, out ipcEvent);
                    ipcEvent?.Dispose();
                    if (running && (openLogin || !wasRunning))
                    {
                        SendAccount(true, args[1], HeadPictureCopy(headPicture), args[0]);
                    }
                    wasRunning = running;
                }
            }
        }

        /// <summary>
        /// RaldeTro deletes the head picture once it has read it, so it is handed a copy, kept in
        /// the same cache file each time; "" without a picture (RaldeTro shows its default).
        /// </summary>
        private static string HeadPictureCopy(string headPicture)
        {
            if (headPicture == null)
            {
                return "";
            }
            string copy = Path.Combine(Path.GetTempPath(), "PCManager", "head" + Path.GetExtension(headPicture));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(headPicture, copy, true);
            return copy;
        }

        /// <summary>
        /// Writes the account message into RaldeTro's data block and sets its event; false when
        /// RaldeTro is not running.
        /// </summary>
        private static bool SendAccount(bool status, string nickName, string headPicture, string userId)
        {
            EventWaitHandle ipcEvent;
            if (!EventWaitHandle.TryOpenExisting(IPC_EVENT_NAME, out ipcEvent))
            {
                return false;
            }
            using (ipcEvent)
            using (MemoryMappedFile block = MemoryMappedFile.CreateOrOpen(IPC_EVENT_NAME + DATA_SUFFIX, DATA_SIZE))
            using (BinaryWriter writer = new BinaryWriter(block.CreateViewStream()))
            {
                writer.Write(ACCOUNT);
                writer.Write(status);
                writer.Write(false);
                writer.Write(nickName);
                writer.Write(headPicture);
                writer.Write(userId);
                writer.Write(status ? 1 : 0);
                writer.Flush();
                ipcEvent.Set();
            }
            Console.WriteLine("sent the " + (status ? "signed-in" : "signed-out") + " account message");
            return true;
        }
    }
}
