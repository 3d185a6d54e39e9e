/*
 * Declares saving, loading and resetting of window positions, per window or per file.
 */
using System.Windows;

public interface IWindowsManager
{
	bool LoadCurrentWindowsPositions(string thisFileName);
	void LoadWindowPosition(Window win);
	bool ResetAllWindowsPositions();
	bool SaveCurrentWindowsPositions(string thisFileName);
	void SaveWindowPosition(Window win);

}
