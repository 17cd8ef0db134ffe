/*
 * Replaces the parent application's files with those in a downloaded update archive and then
 * restarts it. Main finds the process that launched it and exits unless that process has the
 * expected name. It then reads a download address from a remote text file, saves the archive to a
 * temp path, kills the parent, backs up three files and writes each archive entry over its file
 * through extractfile. If a step fails after the download, the archive and install folder are
 * opened so the user can copy the files by hand.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.IO;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;

namespace LFLiveUpdater
{
    class Program
    {
        static void Main(string[] args)
        {
            // On Windows the performance counter gives the launching process's ID; where it reads
            // zero, the fallback below takes it from the Linux process status file.
            int parentid = (int)new PerformanceCounter("Process", "Creating Process ID", "LFLiveUpdater").RawValue;
            if (parentid == 0)
            {
                String stat = File.ReadAllText("/proc/self/stat");
                // The status line looks like "1234 (name) S 987 ...": skipping past ") " leaves "S
                // 987 ...", so split index 1 gives the parent ID 987.
                parentid = int.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1]);
            }
            Process updateparent = Process.GetProcessById(parentid);
            if (updateparent.ProcessName != "Le Fluffie")
            {
                return;
            }
            String tempzip = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".zip");
            ZipFile zipfile = null;
            bool tempok = false;
            try
            {
                Console.WriteLine("Downloading update...");
                StreamReader update = new StreamReader(WebRequest.Create("http://updates.example/Le Fluffie.txt").GetResponse().GetResponseStream());
                // The first line of the remote file is discarded; the second holds the archive's
                // download address.
                update.ReadLine();
                string line = update.ReadLine();
                update.Dispose();
                WebClient downloader = new WebClient();
                downloader.DownloadFile(line, tempzip);
                // From here on the archive exists on disk, so the error path offers a manual
                // install from it instead of a manual download.
                tempok = true;
                Console.WriteLine("Ending Le Fluffie...");
                // The parent is ended and awaited so its files are no longer in use when they are
                // overwritten.
                updateparent.Kill();
                updateparent.WaitForExit();
                Console.WriteLine("Backing up files");
                // Each backup may fail, for example when the file is absent, without stopping the
                // update.
                try { File.Copy(Application.StartupPath + "/Le Fluffie.exe", Application.StartupPath + "/Le Fluffie.exe.bak", true); }
                catch { }
                try { File.Copy(Application.StartupPath + "/X360.dll", Application.StartupPath + "/X360.dll.bak", true); }
                catch { }
                try { File.Copy(Application.StartupPath + "/KV.bin", Application.StartupPath + "/KV.bin.bak", true); }
                catch { }
                zipfile = new ZipFile(File.OpenRead(tempzip));
                Console.WriteLine("Updating Le Fluffie.exe...");
                extractfile(ref zipfile, "Le Fluffie App/Le Fluffie.exe", Application.StartupPath + "/Le Fluffie.exe");
                Console.WriteLine("Updating X360.dll...");
                extractfile(ref zipfile, "Le Fluffie App/X360.dll", Application.StartupPath + "/X360.dll");
                Console.WriteLine("Updating KV.bin...");
                extractfile(ref zipfile, "Le Fluffie App/KV.bin", Application.StartupPath + "/KV.bin");
                zipfile.Close();
                File.Delete(tempzip);
                // Backups are removed only after all three entries were extracted without an
                // exception.
                File.Delete(Application.StartupPath + "/Le Fluffie.exe.bak");
                File.Delete(Application.StartupPath + "/KV.bin.bak");
                File.Delete(Application.StartupPath + "/X360.dll.bak");
                Console.WriteLine("Starting Le Fluffie");
                Process.Start(Application.StartupPath + "/Le Fluffie.exe");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                if (tempok)
                {
                    if (zipfile != null)
                        zipfile.Close();
                    Console.WriteLine("Error: Please replace manually, press any key to continue...");
                    // The archive and the install folder are opened with their default programs;
                    // the archive is deleted once the user's viewer exits.
                    Process p = Process.Start(tempzip);
                    Process.Start(Application.StartupPath);
                    Console.ReadLine();
                    Console.WriteLine("Waiting for zip file to close...");
                    if (p != null)
                    {
                        p.WaitForExit();
                        p.Dispose();
                    }
                    Console.WriteLine("Deleting zip file...");
                    Application.DoEvents();
                    File.Delete(tempzip);
                }
                else
                    Console.WriteLine("Error: Please download manually, press any key to continue...");
            }
        }
        /// <summary>
        /// Copies one archive entry to outdest in 2048-byte chunks, truncating any existing file.
        /// size starts at 2048 so the loop runs at least once, and it stops when Read returns zero
        /// at the end of the entry.
        /// </summary>
        static void extractfile(ref ZipFile zipfile, String entry, String outdest)
        {
            ZipEntry ze = zipfile.GetEntry(entry);
            Stream s = zipfile.GetInputStream(ze);
            FileStream fs = new FileStream(outdest, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
            int size = 2048;
            byte[] data = new byte[size];
            while (size > 0)
            {
                size = s.Read(data, 0, data.Length);
                if (size != 0)
                    fs.Write(data, 0, size);
            }
            fs.Flush();
            fs.Close();
            fs.Dispose();
            s.Close();
        }
    }
}
