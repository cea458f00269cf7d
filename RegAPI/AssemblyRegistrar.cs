/*
 * Registers or unregisters .NET assemblies for COM by running Regasm.exe with /codebase /tlb on
 * each file named on the command line. Main first calls ProcessArguments, which fills the shared
 * static install flag and file list. It then passes each existing file to RegasmAssembly, which
 * reads install to decide between registering and unregistering. Regasm is run from the current
 * runtime directory and from the matching directory of the other bitness, and each outcome is
 * printed to the console.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;
using System.Collections.Specialized;

namespace RegAPI
{
  class AssemblyRegistrar
  {
    /// <summary>
    /// True registers and false unregisters (adds /u); it is set only by ProcessArguments.
    /// </summary>
    static bool install;
    /// <summary>
    /// Paths in command-line order; duplicates are kept and processed again.
    /// </summary>
    static StringCollection files = new StringCollection();

    /// <summary>
    /// This function puts quotes around the string passed to it
    /// </summary>
    static string QuoteString(string str)
    {
      return "\"" + str + "\"";
    }

    /// <summary>
    /// This function calls an external process
    /// </summary>
    static int RunProcess(string exePath,
                          string arguments)
    {
      ProcessStartInfo psi = new ProcessStartInfo(exePath, arguments);

      psi.CreateNoWindow = true;
      psi.UseShellExecute = false;
      psi.RedirectStandardOutput = true;

      using (Process p = Process.Start(psi))
      {
        // Output is read to the end before WaitForExit so that a full output pipe cannot block
        // Regasm while this process waits.
        p.StandardOutput.ReadToEnd();

        p.WaitForExit();

        Application.DoEvents();

        Cursor.Current = Cursors.WaitCursor;

        return p.ExitCode;
      }
    }

    /// <summary>
    /// Registers an assembly
    /// </summary>
    static void RegasmAssembly(string assembly)
    {
      try
      {
        // Get the runtime directory
        string runtimeDirectory = RuntimeEnvironment.GetRuntimeDirectory();

        // Get potential regasm paths
        string runtimeRegasmPath = Path.Combine(runtimeDirectory, "Regasm.exe");
        string otherBitnessRegasmPath = null;

        // A path containing \Framework64\ maps to the same path with \Framework\, and the reverse;
        // if neither folder name appears, only the runtime copy is tried.
        if (runtimeRegasmPath.Contains("\\Framework64\\"))
        {
          otherBitnessRegasmPath = runtimeRegasmPath.Replace("\\Framework64\\", "\\Framework\\");
        }
        else if (runtimeRegasmPath.Contains("\\Framework\\"))
        {
          otherBitnessRegasmPath = runtimeRegasmPath.Replace("\\Framework\\", "\\Framework64\\");
        }
        // Run regasm to do registration/unregistration
        foreach (string regasmPath in new string[] { runtimeRegasmPath, otherBitnessRegasmPath })
        {
          // Missing copies are skipped, so if neither exists nothing runs and success is still
          // printed.
          if (regasmPath != null && File.Exists(regasmPath))
          {
            //
            // Registration : Regasm.exe <assemblypath> /codebase /tlb
            // Unregistration : Regasm.exe <assemblypath> /codebase /tlb /u
            //
            string arguments = QuoteString(assembly) + " /codebase /tlb";
            if (install == false)
            {
              arguments += " /u";
            }
            int exitCode = RunProcess(regasmPath, arguments);
            if (exitCode != 0)
            {
              // A nonzero exit from the first copy skips the second copy, and the catch below
              // reports the failure.
              throw new Exception(regasmPath + " exited with code " + exitCode);
            }
          }
        }

        if (install == true)
        {
          Console.WriteLine("Registration of API done.");
        }
        else
        {
          Console.WriteLine("Unregistration of API done.");
        }
      }

      catch (Exception e)
      {
        Console.WriteLine("Registration of API failed!" + e.ToString());
      }
    }

    /// <summary>
    /// This function parses the command lines arguments
    /// </summary>
    static void ProcessArguments(string[] args)
    {
      // Defaults to install, and the last -i or -u given wins; flags match in any case and any
      // other argument is taken as a file.
      install = true;
      foreach (string arg in args)
      {
        if (arg == null || arg == String.Empty)
        {
          continue;
        }

        string lowerArg = arg.ToLower();

        if (lowerArg == "-i")
        {
          install = true;
        }
        else if (lowerArg == "-u")
        {
          install = false;
        }
        else
        {
          files.Add(arg);
        }
      }
    }

    [STAThread]
    static void Main(string[] args)
    {
      try
      {
        ProcessArguments(args);
        if (files.Count == 0)
        {
          Console.WriteLine("ERROR : No files specified in command line");
          return;
        }

        foreach (string file in files)
        {
          Console.WriteLine("\nProcessing file : " + file);

          // Check if assembly exists
          if (File.Exists(file) == false)
          {
            Console.WriteLine("ERROR : File not found");
            continue;
          }

          RegasmAssembly(file);
        }
      }

      catch (Exception e)
      {
        Console.WriteLine("Exception occurred while running!\n" + e.ToString());
      }
    }
  }
}
