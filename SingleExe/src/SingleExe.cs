/*
 * Unpacks a zip embedded as the resource "payload" into a per-user folder on first run, then
 * starts the unpacked executable. A named mutex serializes extraction across concurrent starts,
 * and any exception ends in an error message box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
internal static class SingleExe {
 [STAThread] static void Main(){try{string data=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"QUASAREN CODEX Portable");string target=Path.Combine(data,"runtime-r8");string exe=Path.Combine(target,"QUASAREN CODEX.exe");
 // Waits up to three minutes for another start to finish extracting; a timeout throws, which
 // reaches the message box.
 using(Mutex m=new Mutex(false,"Local\\QuasarenCodexPortableExtractionR8")){if(!m.WaitOne(TimeSpan.FromMinutes(3)))throw new IOException("Outra inicializacao esta em andamento.");try{
 if(!File.Exists(Path.Combine(target,"ready"))){string temp=Path.Combine(data,"extract-"+Guid.NewGuid().ToString("N"));Directory.CreateDirectory(temp);try{
 // Each entry's resolved path must lie under temp, so a name like ../x aborts extraction; names
 // ending in / become folders.
 using(Stream s=Assembly.GetExecutingAssembly().GetManifestResourceStream("payload"))using(ZipArchive z=new ZipArchive(s,ZipArchiveMode.Read))foreach(ZipArchiveEntry e in z.Entries){string p=Path.GetFullPath(Path.Combine(temp,e.FullName));if(!p.StartsWith(temp+Path.DirectorySeparatorChar,StringComparison.OrdinalIgnoreCase))throw new IOException("Arquivo de pacote invalido.");if(e.FullName.EndsWith("/"))Directory.CreateDirectory(p);else{Directory.CreateDirectory(Path.GetDirectoryName(p));e.ExtractToFile(p,false);}}
 // The folder is renamed into target only after the ready marker exists, so later starts skip a
 // complete copy.
 if(!File.Exists(Path.Combine(temp,"QUASAREN CODEX.exe")))throw new IOException("Pacote incompleto.");File.WriteAllText(Path.Combine(temp,"ready"),"r8");Directory.Move(temp,target);}catch{Directory.Delete(temp,true);throw;}}}finally{m.ReleaseMutex();}}
 // The data folder is passed through an environment variable; the child process is not awaited.
 ProcessStartInfo si=new ProcessStartInfo(exe){UseShellExecute=false,WorkingDirectory=target};si.EnvironmentVariables["QUASAREN_PORTABLE_HOME"]=data;Process.Start(si);}catch(Exception ex){MessageBox.Show(ex.Message,"QUASAREN CODEX",MessageBoxButtons.OK,MessageBoxIcon.Error);}}}
