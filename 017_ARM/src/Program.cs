/*
 * Starts the application with visual styles on and runs the ecReDirectMain form on an STA thread.
 */
using System;
using System.Windows.Forms;


namespace ARM
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new ecReDirectMain());
        }      
    }
}
