// Reads stdin lines on a background thread into a queue the frame loop takes from; notes the end of the input.
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace Host
{
    public sealed class CommandReader
    {
        readonly TextReader m_Input;
        readonly ConcurrentQueue<string> m_Lines = new ConcurrentQueue<string>();
        volatile bool m_Ended;

        public CommandReader(TextReader input)
        {
            m_Input = input;
        }

        /// <summary>True once the input has ended and every line has been taken.</summary>
        public bool Ended
        {
            get { return m_Ended && m_Lines.IsEmpty; }
        }

        public void Start()
        {
            Thread thread = new Thread(ReadAll);
            thread.IsBackground = true;
            thread.Name = "stdin";
            thread.Start();
        }

        public bool TryTake(out string line)
        {
            return m_Lines.TryDequeue(out line);
        }

        void ReadAll()
        {
            string line;
            while ((line = m_Input.ReadLine()) != null)
            {
                m_Lines.Enqueue(line);
            }
            m_Ended = true;
        }
    }
}
