/*
 * Runs an installer package that sits beside this executable, either with no arguments or silently
 * from the command line. Main checks that the package exists, parses -i (with optional target,
 * user and company) or -u, and reads the package's product name to pick one of four embedded
 * response-file templates. For silent runs it fills the template's placeholders, writes it to a
 * temp subfolder and starts the package with that file. It then waits for the package, deletes the
 * file and exits, while argument and start failures print a message and end through
 * ExitInstallation.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;


namespace Setup
{
    class Program
    {
        private const string INVALIDARG = "ERROR: Invalid argument!\n ";
        /// <summary>
        /// Printed ahead of each argument error so the user sees the expected syntax.
        /// </summary>
        private const string HELPMSG =
            "\n HELP:\n -----     " +
            "\n   Setup.exe -i <TARGET> <USERNAME> <COMPANYNAME> =>For Silent Installation" +
            "\n   Setup.exe -u                                   =>For Silent Uninstallation  " +
            "\n\n Parameters:\n -----------" +
            "\n            -i        Installs or configures a product" +
            "\n            -u        Uninstalls or Removes the product" +
            "\n          <TARGET>    Set installation path(optional)" +            
            "\n         <USERNAME>   Set username(optional)" +
            "\n        <COMPANYNAME> Set company name(optional)" +
            "\n  Samples:\n  -------" +
            "\n  Setup.exe -i  \"C:\\Program Files (x86)\\ZendaVik\" \"SampleUser\" \"ZendaVik\"" +
            "\n  Setup.exe -i  \"C:\\Program Files (x86)\\ZendaVik\"" +
            "\n  Setup.exe -u" +
            "\n\n";
        private const string FILEMISSING = "ERROR:  File not found: ";
        private const string DRIVEMISSING = "ERROR:Target path is invalid!!! ";

        private const string MSGCOMPLETED = "\n*** Setup process completed or ended! ***";
        private const string MSGINSTALLING = "Installing...";
        private const string MSGUNINSTALLING = "Uninstalling...";

        /// <summary>
        /// A 64-bit process (8-byte pointers) or a 32-bit process under WOW64, where
        /// PROCESSOR_ARCHITEW6432 is set, gets ProgramFiles(x86); otherwise it gets plain
        /// ProgramFiles.
        /// </summary>
        private static string ProgramFilesFolder()
        {
            if (8 == IntPtr.Size || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }
            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        /// <summary>
        /// Creates the subfolder under the user temp path if it is absent; Main calls this once per
        /// response file, and the second call finds it already there.
        /// </summary>
        static string GetTempFolder()
        {
            string tempFolder = Path.GetTempPath();
            tempFolder = Path.Combine(tempFolder, "Html5Point");
            if (!Directory.Exists(tempFolder))
            {
                Directory.CreateDirectory(tempFolder);
            }
            return tempFolder;
        }

        /// <summary>
        /// Returns true when the path's root drive exists and the path can be made absolute,
        /// writing the normalized path back through currentPath. A relative path such as "app" has
        /// an empty root, so Directory.Exists fails and the result is false.
        /// </summary>
        static bool CheckValidDirectory(string drivePath, ref string currentPath)
        {
            bool retValue = false;

            if (drivePath == "")   // If user didn't provide any path use default path
            {
                // An empty argument becomes a default folder under the program files folder; both
                // locals are set so the checks below and the caller use it.
                drivePath = currentPath =Path.Combine(ProgramFilesFolder() ,"ZendaVik");                
            }

            // Check root drive exists            
            if (Directory.Exists(Path.GetPathRoot(drivePath)))
            {
                try{
                    // GetFullPath throws on malformed paths, for example illegal characters, and
                    // that case is reported as an invalid target instead of escaping.
                    string fullPath = Path.GetFullPath(drivePath);
                    currentPath = fullPath;
                }
                catch(Exception)
                {
                    return false;
                }                

                retValue = true;
            }
            else
            {
                retValue = false;
            }

            return retValue;
         }
    
        /// <summary>
        /// Environment.Exit ends the process at once, so no code after any call to this method
        /// runs.
        /// </summary>
        static void ExitInstallation()
        {
            Console.WriteLine("\n!!!Installation failed!!!");
            Environment.Exit(0);
        }

        
        static void Main(string[] args)
        {
            // Welcome message
            Console.WriteLine("\nSetup started. Please wait...");

            string parameter = string.Empty;
            bool isSilentInstall = false;
            string targetPath = string.Empty;
            string username = string.Empty, company = string.Empty;
            
            // The package is looked up next to this executable, not in the working directory.
            string encPackage = Path.Combine(Path.GetDirectoryName(
                                            Assembly.GetExecutingAssembly().Location), 
                                                "Data.exe");
            
            string setupInputFullPath = Path.Combine(GetTempFolder(), "Setup.iss");            
            string uninstallInputFullPath = Path.Combine(GetTempFolder(), "Uninstall.iss");

            // Check 'Data.exe' (self extract package) is exist
            // If not exist display message and exit
            if (!File.Exists(encPackage))
            {
                Console.Write(FILEMISSING + encPackage);
                ExitInstallation();                
            }

            // Check for command line arguments
            if (args.Length != 0)
            {
                // Only the first argument picks the mode; any value other than -i or -u prints
                // help and stops.
                parameter = args[0].Trim();

                // If silent installation
                if (parameter == "-i")
                {
                    try
                    {
                        // Get installation directory
                        if (args.Length>1)
                            targetPath = args[1].Trim();

                        // targetPath is passed both by value and by ref, so the original text is
                        // checked and the normalized or default path replaces it.
                        if (!CheckValidDirectory(targetPath, ref targetPath))
                        {
                            Console.Write(HELPMSG + DRIVEMISSING);
                            ExitInstallation();
                        }

                        // Whitespace-only values leave username and company empty; non-blank
                        // values are kept untrimmed.
                        if (args.Length>2 && (args[2].Trim() != ""))
                        {
                            username = args[2];
                        }

                        if (args.Length > 3 && (args[3].Trim() != ""))
                        {
                            company = args[3];
                        }
                    }
                    catch
                    {
                        Console.Write(HELPMSG + INVALIDARG);
                        ExitInstallation();
                    }
                    
                }
                // If silent un-installation
                else if (parameter == "-u")
                {
                }
                else
                {
                    Console.Write(HELPMSG + INVALIDARG);
                    ExitInstallation();
                }
                
                // Reached only for -i or -u, since other values exit above; with no arguments the
                // package later starts without a response file.
                isSilentInstall = true;
            }

            // ProductName comes from the package's version resource; any value other than the SDK
            // name, null included, selects the non-SDK templates.
            string productName = GetProductName(encPackage);
            string responseFileText = "";
            if (productName == "HTML5PointSDK")
            {
                // -u picks the uninstall template; -i and the no-argument case pick the setup
                // template, though with no arguments it is never written.
                responseFileText = (parameter=="-u") ? Properties.Resources.html5point_sdk_uninstall_iss
                                                : Properties.Resources.html5point_sdk_setup_iss;
            }
            else
            {
                responseFileText = (parameter == "-u") ? Properties.Resources.html5point_uninstall_iss
                                                : Properties.Resources.html5point_setup_iss;
            }

            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = encPackage;

            if (isSilentInstall )
            {                
                string inputFullPath = (parameter == "-u") ? uninstallInputFullPath : setupInputFullPath;
                // For -u all three values are still empty strings, so any placeholders in the
                // uninstall template become empty.
                responseFileText = responseFileText.Replace("<TARGET>", targetPath).Replace("<USERNAME>", username).Replace("<COMPANYNAME>", company);
                CreateTxtFile(inputFullPath, responseFileText);
                
                // The response-file path is wrapped in quotes so that a temp path containing
                // spaces reaches the package as one argument.
                info.Arguments = "/s /f1\"" + inputFullPath + "\"";                

                if (parameter == "-i")
                {
                    Console.WriteLine(MSGINSTALLING);
                }
                else if (parameter == "-u")
                {
                    Console.WriteLine(MSGUNINSTALLING);
                }
            }

            Process extractPackage = new Process();
            extractPackage.StartInfo = info;

            try
            {
                extractPackage.Start();
                // Waiting for exit means the package has finished with the response file before it
                // is deleted below.
                extractPackage.WaitForExit();

                if (parameter == "-i")
                {
                    // Delete input file
                    if (File.Exists(setupInputFullPath))
                    {
                        File.Delete(setupInputFullPath);
                    }
                }
                else if (parameter == "-u")
                {
                    if (File.Exists(uninstallInputFullPath))
                    {
                        File.Delete(uninstallInputFullPath);
                    }
                }

                Console.WriteLine(MSGCOMPLETED);
            }
            catch
            {
                // If the package cannot be started, the response file stays in the temp folder and
                // the failure message is shown.
                ExitInstallation();
            }

            // A completed run ends with exit code 1, while every ExitInstallation path ends with
            // code 0.
            Environment.Exit(1);
        }

        static void CreateTxtFile(string filePath, string fileContents)
        {
            File.WriteAllText(filePath, fileContents);
        }

        static string GetProductName(string filePath)
        {
          // Reads the ProductName field of the file's version resource, which Main compares with
          // the SDK name.
          return FileVersionInfo.GetVersionInfo(filePath).ProductName;
        }
    }
}
