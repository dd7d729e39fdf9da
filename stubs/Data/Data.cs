// Stand-in for Data.exe, the InstallShield self-extracting package of HTML5Point
// (InstallShield's engine with the product inside), which can't be had here.
// It prints the arguments it was started with and the text of the /f1 response file.
using System;
using System.IO;

namespace Data
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("Data.exe started with: " + string.Join(" ", args));
            foreach (string arg in args)
            {
                if (arg.StartsWith("/f1"))
                {
                    // Shows the response file; InstallShield replays it.
                    Console.WriteLine(File.ReadAllText(arg.Substring(3)));
                }
            }
        }
    }
}
