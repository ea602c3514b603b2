/*
 * Holds the settings for starting a process: a file name, its arguments, a verb and whether to use
 * the shell. It only stores them, and each property reads and writes its field directly.
 */
namespace InTheHand.Diagnostics
{
    public sealed class ProcessStartInfo
    {
        private string m_filename;
        private string m_arguments;
        private bool m_shellexecute;
        private string m_verb;

		public ProcessStartInfo() {
			m_shellexecute = true;
		}

		public ProcessStartInfo(string fileName)
		: this() {
			m_filename = fileName;
		}

		public ProcessStartInfo(string fileName, string arguments)
		: this(fileName) {
			m_arguments = arguments;
		}

        public string Arguments
        {
            get { return m_arguments; }
            set { m_arguments = value; }
        }

        public string FileName
        {
            get { return m_filename; }
            set { m_filename = value; }
        }

        public bool UseShellExecute
        {
            get { return m_shellexecute; }
            set { m_shellexecute = value; }
        }

		public string Verb {
			get { return m_verb; }
			set { m_verb = value; }
		}
    }
}
