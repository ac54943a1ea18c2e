/*
 * Stores small texts as files in a per-user local data folder, encrypted with Windows DPAPI under
 * machine scope and with no extra entropy. Save and load both build the file path from
 * GetDataFolder, which creates the folder on first use.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Lantatro.App.Managers;

public class ApplicationManager
{
    public const string APP_DATA_FOLDER = "LantatroProxy";
    public static string GetDataFolder()
    {
        string dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), APP_DATA_FOLDER);
        if (!Directory.Exists(dataFolder))
        {
            Directory.CreateDirectory(dataFolder);
        }
        return dataFolder;
    }
    public static async Task SaveProtectTextAsync(string text, string fileName)
    {
        // Runs synchronously despite being async. A file of the same name is overwritten.
        byte[] encrypted = ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.LocalMachine);
        File.WriteAllBytes(Path.Combine(GetDataFolder(), fileName), encrypted);
        await Task.CompletedTask;
    }
    public static async Task<string?> LoadProtectTextAsync(string fileName)
    {
        string file = Path.Combine(GetDataFolder(), fileName);
        if (!File.Exists(file))
        {
            return null;
        }
        byte[] encrypted = File.ReadAllBytes(file);
        // Unprotect throws on data written on another machine or altered since.
        byte[] text = ProtectedData.Unprotect(encrypted, null, DataProtectionScope.LocalMachine);
        return await Task.FromResult(Encoding.UTF8.GetString(text));
    }
}
