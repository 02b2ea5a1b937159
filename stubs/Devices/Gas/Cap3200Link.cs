// Stands in for the serial side of a Capelec CAP 3200 (CommCAP3200 and the gas and smoke classes
// built on it), reached through the Bluetooth stand-in (TCP, named in TELROZA_BT_DEVICES). Frames
// both ways are [letter][length][data...][check], the check making the sum of all bytes 0 mod 256.
// The analyser answers one frame at a time with a pause after each (--gap, longer than the 50 ms
// the link waits before it hands a reply on).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace TelroZa.Devices
{
    /// <summary>
    /// The CAP 3200 framing shared by the gas analyser and the smoke meter: the app's commands are
    /// read from the stream, each good one goes to Answer, and the answers wait in a queue that
    /// sends one frame per gap. A command answered while an answer to the same letter still waits
    /// is answered once.
    /// </summary>
    public abstract class Cap3200Link : SerialTesterStandIn
    {
        private readonly List<byte> command = new List<byte>();
        private readonly LinkedList<byte[]> answers = new LinkedList<byte[]>();
        private readonly List<string> commands = new List<string>();
        private readonly TimeSpan gap;

        protected Cap3200Link(string[] args) : base(args)
        {
            gap = TimeSpan.FromMilliseconds(Number("gap", 100));
        }

        /// <summary>The commands the app sent, each as its letter followed by its data as text.</summary>
        public IReadOnlyList<string> Commands
        {
            get
            {
                lock (commands)
                {
                    return commands.ToArray();
                }
            }
        }

        protected override TimeSpan Period => gap;

        protected override void Received(byte[] chunk)
        {
            foreach (byte b in chunk)
            {
                command.Add(b);
                if (command.Count >= 2 && command.Count == command[1] + 3)
                {
                    byte sum = 0;
                    foreach (byte c in command)
                    {
                        sum += c;
                    }
                    byte[] data = command.GetRange(2, command[1]).ToArray();
                    byte letter = command[0];
                    command.Clear();
                    if (sum == 0)
                    {
                        lock (commands)
                        {
                            commands.Add((char)letter + Encoding.ASCII.GetString(data));
                        }
                        Answer(letter, data);
                    }
                }
            }
        }

        /// <summary>Sends the next waiting answer, one per gap.</summary>
        protected override void Periodic()
        {
            if (answers.Count > 0)
            {
                byte[] frame = answers.First.Value;
                answers.RemoveFirst();
                Send(frame);
            }
        }

        /// <summary>A new link starts with nothing waiting and no half-read command.</summary>
        protected override void Connected()
        {
            lock (this)
            {
                answers.Clear();
                command.Clear();
            }
        }

        /// <summary>Answers one command of the app (letter and data).</summary>
        protected abstract void Answer(byte letter, byte[] data);

        /// <summary>Queues a frame, unless one with the same letter waits already.</summary>
        protected void Reply(byte[] frame)
        {
            foreach (byte[] waiting in answers)
            {
                if (waiting[0] == frame[0])
                {
                    return;
                }
            }
            answers.AddLast(frame);
        }

        /// <summary>The frame of a letter and its data; spoiled, its check byte is off by one.</summary>
        protected static byte[] Frame(char letter, byte[] data, bool spoiled = false)
        {
            byte[] frame = new byte[data.Length + 3];
            frame[0] = (byte)letter;
            frame[1] = (byte)data.Length;
            data.CopyTo(frame, 2);
            byte sum = 0;
            for (int i = 0; i < frame.Length - 1; i++)
            {
                sum += frame[i];
            }
            frame[frame.Length - 1] = (byte)(256 - sum + (spoiled ? 1 : 0));
            return frame;
        }

        /// <summary>
        /// The text message frame (the app's 0x4E / 'F' reply): key set, key status and the two
        /// display lines of 25 characters.
        /// </summary>
        protected static byte[] TextFrame(char letter, byte keySet, byte keyStatus, string line1, string line2)
        {
            string text = Fit(line1, 25) + Fit(line2, 25);
            byte[] data = new byte[2 + text.Length];
            data[0] = keySet;
            data[1] = keyStatus;
            Encoding.ASCII.GetBytes(text).CopyTo(data, 2);
            return Frame(letter, data);
        }

        private static string Fit(string text, int width)
        {
            text = text ?? string.Empty;
            return text.Length > width ? text.Substring(0, width) : text.PadRight(width);
        }

        /// <summary>
        /// A number right-aligned in a field of the width, with as many of the decimals as fit
        /// (invariant culture, '.' as the decimal point). The CAP 2500 writes its numbers so too.
        /// </summary>
        internal static string Field(double value, int width, int decimals)
        {
            for (int d = decimals; d >= 0; d--)
            {
                string text = value.ToString("F" + d, CultureInfo.InvariantCulture);
                if (text.Length <= width)
                {
                    return text.PadLeft(width);
                }
            }
            throw new ArgumentException(value + " does not fit in " + width + " characters");
        }

        /// <summary>A number of the command line, invariant culture.</summary>
        protected static double Parse(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
