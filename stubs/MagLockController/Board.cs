// Stand-in for the MagLock One control board (the device is not available here). It answers
// the plug-in's frames on a pseudo-terminal, so the plug-in's own SerialPort code runs against it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace MagLockController
{
    public class Board : IDisposable
    {
        const int O_RDWR = 0x2, O_NOCTTY = 0x100, O_NONBLOCK = 0x800;

        [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] static extern int close(int fd);

        readonly int _master;
        readonly Thread _reader;
        readonly List<string> _frames = new List<string>();
        volatile bool _stopped;
        DateTime? _releasedAt;
        int _drawer;

        public Board(int station, string linkPath)
        {
            Station = station;
            _master = posix_openpt(O_RDWR | O_NOCTTY | O_NONBLOCK);
            if (_master < 0 || grantpt(_master) != 0 || unlockpt(_master) != 0)
            {
                throw new IOException("Unable to open a pseudo-terminal: errno " + Marshal.GetLastWin32Error());
            }
            TerminalPath = Marshal.PtrToStringAnsi(ptsname(_master));
            LinkPath = linkPath;
            File.Delete(linkPath);
            File.CreateSymbolicLink(linkPath, TerminalPath);
            _reader = new Thread(Run) { IsBackground = true };
            _reader.Start();
        }

        public int Station { get; private set; }
        public string TerminalPath { get; private set; }
        public string LinkPath { get; private set; }

        // The frames received so far, in order, each without its CR LF.
        public List<string> Frames
        {
            get { lock (_frames) return new List<string>(_frames); }
        }

        // How long a released drawer waits until it is opened.
        public TimeSpan OpensAfter { get; set; } = TimeSpan.FromSeconds(1);

        // WaitingForOpen (5) after a release until the drawer is opened, WaitingForClose (6) for two seconds more, then Idle (0).
        int Status
        {
            get
            {
                if (_releasedAt == null) return 0;
                var elapsed = DateTime.UtcNow - _releasedAt.Value;
                return elapsed < OpensAfter ? 5 : elapsed < OpensAfter + TimeSpan.FromSeconds(2) ? 6 : 0;
            }
        }

        void Run()
        {
            var buffer = new byte[256];
            StringBuilder frame = null;
            while (!_stopped)
            {
                // Fails with EIO while nobody holds the terminal open, and EAGAIN while nothing came.
                int count = (int)read(_master, buffer, (IntPtr)buffer.Length);
                if (count <= 0)
                {
                    Thread.Sleep(20);
                    continue;
                }
                foreach (char c in Encoding.ASCII.GetString(buffer, 0, count))
                {
                    if (c == '@')
                    {
                        frame = new StringBuilder("@");
                    }
                    else if (frame != null && c == '\n' && frame[frame.Length - 1] == '\r')
                    {
                        Handle(frame.ToString(0, frame.Length - 1));
                        frame = null;
                    }
                    else if (frame != null)
                    {
                        frame.Append(c);
                    }
                }
            }
            close(_master);
        }

        void Handle(string frame)
        {
            Console.WriteLine("Received: {0}", frame);
            lock (_frames) _frames.Add(frame);
            if (frame.Length < 5 || frame.Substring(1, 2) != Station.ToString("00")) return;

            string command = frame.Substring(3, 2);
            if (command == "OD")
            {
                _drawer = int.Parse(frame.Substring(frame.Length - 2));
                _releasedAt = DateTime.UtcNow;
            }
            else if (command == "RS")
            {
                string reply = String.Format("={0:00}RS{1:00}{2:00}", Station, Status, _drawer).PadRight(41, '0');
                Console.WriteLine("Replying: {0}", reply);
                byte[] bytes = Encoding.ASCII.GetBytes(reply + "\r\n");
                write(_master, bytes, (IntPtr)bytes.Length);
            }
        }

        public void Dispose()
        {
            _stopped = true;
            _reader.Join();
            File.Delete(LinkPath);
        }
    }
}
