/*
 * Runs SignoAPIDigSigMemDemoCSharpForm until it closes, on an STAThread thread as Windows Forms
 * needs.
 */
using System;
using System.Windows.Forms;

namespace SignoAPIDigSigMemDemoCSharp
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new SignoAPIDigSigMemDemoCSharpForm());
        }
    }
}
