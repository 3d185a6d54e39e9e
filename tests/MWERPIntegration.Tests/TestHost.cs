using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Dalderio.Addin.Integration;
using MW_ERP_Integration;
using MwPDMApi;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Sets SharedCode up as Initialize does, but with the host stand-in reading a settings file made
/// for the test (PAR_DIR and LST_DIR in a fresh temp folder) and with the test's own database.
/// </summary>
internal static class TestHost
{
    internal static string ParDir { get; private set; }
    internal static string LstDir { get; private set; }

    internal static FakeDatabase Setup(params string[] settings)
    {
        string root = Path.Combine(Path.GetTempPath(), "mwerp-tests", Guid.NewGuid().ToString("N"));
        ParDir = Path.Combine(root, "par");
        LstDir = Path.Combine(root, "lst");
        Directory.CreateDirectory(Path.Combine(ParDir, "IXTADOR ERP Integration"));
        Directory.CreateDirectory(Path.Combine(ParDir, "MW ERP Integration"));
        Directory.CreateDirectory(LstDir);
        string settingsFile = Path.Combine(root, "host.settings");
        File.WriteAllLines(settingsFile, new[] { "OPTION.PAR_DIR=" + ParDir, "OPTION.LST_DIR=" + LstDir, "LANG=EN", "USER_NAME=tester", "USER_ID=7" }.Concat(settings));
        Environment.SetEnvironmentVariable(PdmApi.SettingsVariable, settingsFile);

        FakeDatabase db = new FakeDatabase();
        SharedCode.MyMwPdmApi = new PdmApi();
        SharedCode.Localizer = new Localization();
        SharedCode.RevScheme = new RevisionScheme();
        SharedCode.DBConnection = db;
        ResetStatics(typeof(ApplicationShared));
        ApplicationShared.ReloadDateTimeFormats = true;
        return db;
    }

    /// <summary>
    /// Clears the lazily built caches of a static class, so each test reads its own settings.
    /// </summary>
    internal static void ResetStatics(Type type)
    {
        foreach (FieldInfo field in type.GetFields(BindingFlags.NonPublic | BindingFlags.Static).Where(f => !f.IsLiteral && !f.IsInitOnly))
        {
            field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
        }
    }

    internal static void WriteParFile(string relativePath, params string[] lines)
    {
        File.WriteAllLines(Path.Combine(ParDir, relativePath), lines);
    }
}
