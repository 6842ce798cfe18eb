/*
 * Main only constructs CodeFiles with the raw command-line arguments and then drops the object.
 */
using System;

namespace ciph8000
{
    static class Program
    {
        [STAThread]
        static void Main(string[] arg)
        {
            new CodeFiles(arg);
        }
    }
}
