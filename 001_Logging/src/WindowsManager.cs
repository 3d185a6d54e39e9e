using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;

/// <summary>
/// IWindowsManager over one XML file: each window's Left, Top, Width, Height and WindowState, keyed
/// by the window's type full name. SaveWindowPosition writes the file at once; LoadWindowPosition
/// puts a saved window back, kept on the visible screen area. The file work is in
/// WindowPositionsFile, which names no WPF type.
/// </summary>
internal class WindowsManager : IWindowsManager
{
    private readonly string _fileName;
    private readonly WindowPositionsFile _positions = new WindowPositionsFile();

    /// <summary>
    /// fileName is the full name of the positions file; the entries saved in it before are read
    /// when it exists.
    /// </summary>
    internal WindowsManager(string fileName)
    {
        _fileName = fileName;
        if (File.Exists(fileName))
        {
            _positions.Read(fileName);
        }
    }

    /// <summary>
    /// Puts the window where it was last saved: position, and size when the user can resize it,
    /// then its state (a maximized window opens maximized on that screen). A window never saved is
    /// left where it is.
    /// </summary>
    public void LoadWindowPosition(Window win)
    {
        SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), win.GetType().FullName);

        if (_positions.Entries.TryGetValue(win.GetType().FullName, out WindowPositionsFile.Entry saved))
        {
            WindowPositionsFile.Entry entry = WindowPositionsFile.KeepInArea(saved, SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop,
                SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
            if (win.ResizeMode == ResizeMode.CanResize || win.ResizeMode == ResizeMode.CanResizeWithGrip)
            {
                win.Width = entry.Width;
                win.Height = entry.Height;
            }
            win.Left = entry.Left;
            win.Top = entry.Top;
            win.WindowState = entry.State == WindowState.Maximized.ToString() ? WindowState.Maximized : WindowState.Normal;
        }

        SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), win.GetType().FullName);
    }

    /// <summary>
    /// Keeps the window's normal bounds (the restore bounds when it is maximized or minimized) and
    /// whether it is maximized, and writes the file. A minimized window is saved as normal.
    /// </summary>
    public void SaveWindowPosition(Window win)
    {
        SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), win.GetType().FullName);

        Rect bounds = win.WindowState == WindowState.Normal || win.RestoreBounds.IsEmpty
            ? new Rect(win.Left, win.Top, win.ActualWidth, win.ActualHeight)
            : win.RestoreBounds;
        _positions.Entries[win.GetType().FullName] = new WindowPositionsFile.Entry
        {
            Left = bounds.Left,
            Top = bounds.Top,
            Width = bounds.Width,
            Height = bounds.Height,
            State = (win.WindowState == WindowState.Maximized ? WindowState.Maximized : WindowState.Normal).ToString()
        };
        _positions.Write(_fileName);

        SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), win.GetType().FullName);
    }

    /// <summary>
    /// Replaces the entries with those of thisFileName; the manager's own file is unchanged until
    /// the next save.
    /// </summary>
    public bool LoadCurrentWindowsPositions(string thisFileName)
    {
        return _positions.Read(thisFileName);
    }

    public bool SaveCurrentWindowsPositions(string thisFileName)
    {
        return _positions.Write(thisFileName);
    }

    /// <summary>
    /// Forgets every saved position and deletes the file.
    /// </summary>
    public bool ResetAllWindowsPositions()
    {
        _positions.Entries.Clear();
        return _positions.Delete(_fileName);
    }
}

/// <summary>
/// The saved window positions and their XML file:
/// &lt;WindowPositions&gt;&lt;Window Name="type full name" Left Top Width Height WindowState/&gt;...,
/// numbers in invariant form. Names no WPF type, so it can be used where WPF cannot load.
/// </summary>
internal class WindowPositionsFile
{
    internal class Entry
    {
        internal double Left;
        internal double Top;
        internal double Width;
        internal double Height;
        /// <summary>
        /// The WindowState name, "Normal" or "Maximized".
        /// </summary>
        internal string State = "Normal";
    }

    internal Dictionary<string, Entry> Entries { get; private set; } = new Dictionary<string, Entry>();

    /// <summary>
    /// Replaces the entries with the file's; false (logged, entries unchanged) when it cannot be
    /// read.
    /// </summary>
    internal bool Read(string fileName)
    {
        SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), fileName);

        bool ok = true;
        try
        {
            Dictionary<string, Entry> entries = new Dictionary<string, Entry>();
            foreach (XElement win in XDocument.Load(fileName).Root.Elements("Window"))
            {
                entries[(string)win.Attribute("Name")] = new Entry
                {
                    Left = Number(win, "Left"),
                    Top = Number(win, "Top"),
                    Width = Number(win, "Width"),
                    Height = Number(win, "Height"),
                    State = (string)win.Attribute("WindowState") ?? "Normal"
                };
            }
            Entries = entries;
        }
        catch (Exception ex)
        {
            ok = false;
            SharedCode.Log.WriteError(ex, "Unable to read window positions: " + fileName, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), fileName + "|" + ok.ToString());
        return ok;
    }

    private static double Number(XElement win, string attribute)
    {
        return double.Parse((string)win.Attribute(attribute), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Writes every entry to fileName, making its folder when needed; false (logged) on failure.
    /// </summary>
    internal bool Write(string fileName)
    {
        SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), fileName);

        bool ok = true;
        try
        {
            string folder = Path.GetDirectoryName(fileName);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            new XDocument(new XElement("WindowPositions", Entries.Select(e => new XElement("Window",
                new XAttribute("Name", e.Key),
                new XAttribute("Left", e.Value.Left.ToString("R", CultureInfo.InvariantCulture)),
                new XAttribute("Top", e.Value.Top.ToString("R", CultureInfo.InvariantCulture)),
                new XAttribute("Width", e.Value.Width.ToString("R", CultureInfo.InvariantCulture)),
                new XAttribute("Height", e.Value.Height.ToString("R", CultureInfo.InvariantCulture)),
                new XAttribute("WindowState", e.Value.State))))).Save(fileName);
        }
        catch (Exception ex)
        {
            ok = false;
            SharedCode.Log.WriteError(ex, "Unable to write window positions: " + fileName, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), fileName + "|" + ok.ToString());
        return ok;
    }

    /// <summary>
    /// Deletes fileName if it is there; false (logged) when it cannot be deleted.
    /// </summary>
    internal bool Delete(string fileName)
    {
        bool ok = true;
        try
        {
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
        }
        catch (Exception ex)
        {
            ok = false;
            SharedCode.Log.WriteError(ex, "Unable to delete window positions: " + fileName, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }
        return ok;
    }

    /// <summary>
    /// The entry moved (and shrunk when larger) so that it lies wholly inside the area, e.g. a
    /// window saved on a screen that is gone comes back onto the screens there are.
    /// </summary>
    internal static Entry KeepInArea(Entry entry, double areaLeft, double areaTop, double areaWidth, double areaHeight)
    {
        double width = Math.Min(entry.Width, areaWidth);
        double height = Math.Min(entry.Height, areaHeight);
        return new Entry
        {
            Width = width,
            Height = height,
            Left = Math.Max(areaLeft, Math.Min(entry.Left, areaLeft + areaWidth - width)),
            Top = Math.Max(areaTop, Math.Min(entry.Top, areaTop + areaHeight - height)),
            State = entry.State
        };
    }
}
