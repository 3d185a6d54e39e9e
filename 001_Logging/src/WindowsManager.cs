using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;

/// <summary>
/// IWindowsManager over one XML file, &lt;WindowPositions&gt;&lt;Window Name="type full name" Left
/// Top Width Height WindowState/&gt;..., numbers in invariant form. SaveWindowPosition writes the
/// file at once; LoadWindowPosition puts a saved window back.
/// </summary>
internal class WindowsManager : IWindowsManager
{
	private readonly string _fileName;
	private XElement _positions = new XElement("WindowPositions");

	/// <summary>
	/// fileName is the full name of the positions file; the entries saved in it before are read
	/// when it exists.
	/// </summary>
	internal WindowsManager(string fileName)
	{
		_fileName = fileName;
		if (File.Exists(fileName))
		{
			LoadCurrentWindowsPositions(fileName);
		}
	}

	private XElement Saved(Window win)
	{
		return _positions.Elements("Window").FirstOrDefault(e => (string)e.Attribute("Name") == win.GetType().FullName);
	}

	/// <summary>
	/// Puts the window where it was last saved: position, and size when the user can resize it,
	/// then its state. A window never saved is left where it is.
	/// </summary>
	public void LoadWindowPosition(Window win)
	{
		SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), win.GetType().FullName);

		XElement saved = Saved(win);
		if (saved != null)
		{
			if (win.ResizeMode == ResizeMode.CanResize || win.ResizeMode == ResizeMode.CanResizeWithGrip)
			{
				win.Width = (double)saved.Attribute("Width");
				win.Height = (double)saved.Attribute("Height");
			}
			win.Left = (double)saved.Attribute("Left");
			win.Top = (double)saved.Attribute("Top");
			win.WindowState = (string)saved.Attribute("WindowState") == WindowState.Maximized.ToString() ? WindowState.Maximized : WindowState.Normal;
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
		Saved(win)?.Remove();
		_positions.Add(new XElement("Window",
			new XAttribute("Name", win.GetType().FullName),
			new XAttribute("Left", bounds.Left),
			new XAttribute("Top", bounds.Top),
			new XAttribute("Width", bounds.Width),
			new XAttribute("Height", bounds.Height),
			new XAttribute("WindowState", (win.WindowState == WindowState.Maximized ? WindowState.Maximized : WindowState.Normal).ToString())));
		SaveCurrentWindowsPositions(_fileName);

		SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), win.GetType().FullName);
	}

	/// <summary>
	/// Runs the file work; false (logged) when it fails.
	/// </summary>
	private bool Try(string what, string fileName, Action work)
	{
		try
		{
			work();
			return true;
		}
		catch (Exception ex)
		{
			SharedCode.Log.WriteError(ex, "Unable to " + what + " window positions: " + fileName, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
			return false;
		}
	}

	/// <summary>
	/// Replaces the entries with those of thisFileName; the manager's own file is unchanged until
	/// the next save.
	/// </summary>
	public bool LoadCurrentWindowsPositions(string thisFileName)
	{
		return Try("read", thisFileName, () => _positions = XElement.Load(thisFileName));
	}

	public bool SaveCurrentWindowsPositions(string thisFileName)
	{
		return Try("write", thisFileName, () =>
		{
			Directory.CreateDirectory(Path.GetDirectoryName(thisFileName));
			_positions.Save(thisFileName);
		});
	}

	/// <summary>
	/// Forgets every saved position and deletes the file.
	/// </summary>
	public bool ResetAllWindowsPositions()
	{
		_positions.RemoveAll();
		return Try("delete", _fileName, () =>
		{
			if (File.Exists(_fileName))
			{
				File.Delete(_fileName);
			}
		});
	}
}
