// Stand-in for the SevLock licence library (SevLockApi). The real library is not available here.
// The trial counts days from the first start of the named application, kept in the registry
// (HKCU\Software\SevLock\<application>, value FirstStart). No key exists: IsRegisteredWithSerial
// is always false and ReadKeyFile always refuses.
using System;
using System.Globalization;
using Microsoft.Win32;

public static class SevLockApi
{
    /// <summary>Error code of ReadKeyFile: the key is not valid.</summary>
    public const int InvalidKey = 3;

    static string application;

    /// <summary>
    /// Opens the trial record of the application, writing its first start when there is none.
    /// Fails for an empty name or when the registry can't be written.
    /// </summary>
    public static bool InitializeAccess(string applicationName, int trialDays)
    {
        if (string.IsNullOrEmpty(applicationName) || trialDays <= 0)
            return false;
        try
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\SevLock\" + applicationName))
            {
                if (key.GetValue("FirstStart") == null)
                    key.SetValue("FirstStart", DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            }
            application = applicationName;
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static bool IsRegisteredWithSerial()
    {
        return false;
    }

    /// <summary>Whole days since the first start of the application opened last.</summary>
    public static int DaysUsed()
    {
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\SevLock\" + application))
        {
            DateTime firstStart;
            if (key == null || !DateTime.TryParseExact(key.GetValue("FirstStart") as string, "yyyy-MM-dd",
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out firstStart))
                return int.MaxValue;
            return Math.Max(0, (DateTime.Today - firstStart).Days);
        }
    }

    public static bool TrialExpired(int trialDays)
    {
        return DaysUsed() >= trialDays;
    }

    public static int ReadKeyFile(string path, int flags)
    {
        return InvalidKey;
    }
}
