namespace SunMoon
{
    using System;
    using System.Windows.Forms;

    static class Program
    {
        /// <summary>
        /// The main form opens its databases, the town and the licence first; it is shown only
        /// when that start succeeds.
        /// </summary>
        [STAThread]
        static void Main()
        {
            FMain main = new FMain();
            if (main.Start())
                Application.Run(main);
        }
    }
}
