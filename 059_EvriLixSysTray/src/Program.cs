using System;
using System.Windows.Forms;
using EvriLix.Core.Helpers;
using EvriLix.Core.Registry;

namespace EvriLix.SysTray
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        { }
    }
}
